/*
 * Plays a paged cutscene whose pages are prefab names queued by AssignCutscenes, loaded
 * asynchronously from the bundle "cutscene/" plus the package name and instantiated under this
 * object. CheckResources runs every frame once the bundle manager is initialised and keeps one
 * page showing and one hidden page preloaded, promoting the preloaded page after the current one
 * is destroyed. A click only sets advanceFlag, and the actual Advance happens on the next
 * metronome beat, which is also forwarded to the current page. A non-null currentAsset or
 * nextAsset marks a load in flight and blocks every readiness check.
 */
using System.Collections;
using System.Collections.Generic;
using AssetBundles;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Events;

namespace Cutscene
{
    public class CutsceneManager : MonoBehaviour
    {
        /// <summary>
        /// Set at the end of Initialize; until then Update returns early and no current-page load
        /// is started.
        /// </summary>
        protected bool 					isAssetBundleManagerInitialized 	= false;

        [SerializeField]
        private Metronome ticker;
        /// <summary>
        /// Built lazily by the Beat property so OnBeat is subscribed once; the same instance has to
        /// be passed to both RegisterOnTick and UnregisterOnTick.
        /// </summary>
        private Metronome.Beat beat;

        public Image loadingSprite;

        [SerializeField]
        private CutscenePage currentPage = null;
        /// <summary>
        /// Non-null only while the current page's load runs; IsLoaded and Skip rely on this.
        /// </summary>
        private AssetBundles.AssetBundleLoadAssetOperation currentAsset = null;

        [SerializeField]
        private CutscenePage nextPage = null;
        private AssetBundles.AssetBundleLoadAssetOperation nextAsset = null;




        public string                   cutscenePackageName = string.Empty;
        public string[]                 cutscenePrefabNames = new string[0];
        /// <summary>
        /// Each name is dequeued once, so an empty queue means every page has been requested, not
        /// that every page has been shown.
        /// </summary>
        public Queue<string>            pagesToLoad = new Queue<string>();

        /// <summary>
        /// Set by OnClick and consumed on the next beat, so page changes land on the ticker's
        /// rhythm rather than on the click frame.
        /// </summary>
        public bool advanceFlag = false;

        /// <summary>
        /// Target volume of the page that was replaced; -1 means there is none yet, and
        /// GetBackingVolume then skips the ease.
        /// </summary>
        public float previousBackingVolume = -1;

        protected IEnumerator Initialize()
        {
            previousBackingVolume = -1;

            // Keeps the manager and its child pages alive across scene loads.
            DontDestroyOnLoad( gameObject );

            AssetBundleManager.SetSourceAssetBundleURL( AssetBundleManager.GetStreamingAssetsPath() + "/" );

            var request = AssetBundleManager.Initialize();

            if( request != null )
            {
                yield return StartCoroutine( request ) ;
            }

            isAssetBundleManagerInitialized = true;
        }

        protected IEnumerator InstantiateCurrentGameObjectAsync( string assetBundleName, string assetName )
        {
            float startTime = Time.realtimeSinceStartup;

            currentAsset = AssetBundleManager.LoadAssetAsync( assetBundleName, assetName, typeof( GameObject ) );
            // Kept locally so the check after the wait can tell whether Skip or a newer load
            // replaced the field meanwhile.
            var operation = currentAsset;

            if( currentAsset == null )
            {
                yield break;
            }

            yield return StartCoroutine( currentAsset );

            // Skip dropped this load while it ran: its page is no longer wanted.
            if( currentAsset != operation ) yield break;

            GameObject prefab = currentAsset.GetAsset<GameObject>();

            if( prefab != null )
            {
                GameObject go = Instantiate( prefab );

                AssignCurrentPage( go );
            }

            // Real time is used, so the logged load time is unaffected by time scale.
            float elapsedTime = Time.realtimeSinceStartup - startTime;

            if( prefab != null ) Debug.Log( assetName + " was loaded successfully in " + elapsedTime + " seconds" );
            else Debug.LogWarning( assetName + " wasn't loaded after " + elapsedTime + " seconds" );

            // Cleared even when the prefab was missing, so IsLoaded turns true and CheckResources
            // can move on to the preloaded page.
            currentAsset = null;
        }

        protected IEnumerator InstantiateNextGameObjectAsync( string assetBundleName, string assetName )
        {
            float startTime = Time.realtimeSinceStartup;

            nextAsset = AssetBundleManager.LoadAssetAsync( assetBundleName, assetName, typeof( GameObject ) );
            var operation = nextAsset;

            if( nextAsset == null )
            {
                yield break;
            }

            yield return StartCoroutine( nextAsset );

            if( nextAsset != operation ) yield break;

            GameObject prefab = nextAsset.GetAsset<GameObject>();

            if( prefab != null )
            {
                GameObject go = Instantiate( prefab );

                AssignNextPage( go );
            }

            float elapsedTime = Time.realtimeSinceStartup - startTime;

            if( prefab != null ) Debug.Log( assetName + " was loaded successfully in " + elapsedTime + " seconds" );
            else Debug.LogWarning( assetName + " wasn't loaded after " + elapsedTime + " seconds" );

            nextAsset = null;
        }

        public Metronome Ticker
        {
            get
            {
                // Falls back to the game state manager's UITicker when none was set in the
                // inspector; stays null when no manager exists.
                if( ticker == null && GameStateManager.Get( false ) != null )
                {
                    ticker = GameStateManager.Get( false ).UITicker;
                }

                return ticker;
            }
        }

        protected Metronome.Beat Beat
        {
            get
            {
                if( beat == null )
                {
                    beat = new Metronome.Beat( "CutsceneManager - " + gameObject.name );
                    beat.OnBeat += OnBeat;
                }
                return beat;
            }
        }

        /// <summary>
        /// Advance runs before the page is beaten, so a page promoted by Advance already receives
        /// this same beat.
        /// </summary>
        protected void OnBeat( Metronome ticker )
        {
            if( advanceFlag )
            {
                advanceFlag = false;
                Advance();
            }

            if( CurrentPage != null )
            {
                CurrentPage.Beat();
            }
        }

        /// <summary>
        /// Appends to any names already queued, then hooks the beat handler into the ticker.
        /// </summary>
        public void AssignCutscenes( string bundleName, string[] prefabNames )
        {
            cutscenePackageName = bundleName;
            for( int i = 0;i < prefabNames.Length; i++ )
            {
                pagesToLoad.Enqueue( prefabNames[ i ] );
            }

            if( Ticker != null )
            {
                Ticker.RegisterOnTick( Beat );
            }
        }

        public Queue<string> PagesToLoad
        {
            get
            {
                return pagesToLoad;
            }
        }

        /// <summary>
        /// Example: with queue A, B, C and nothing loaded, the first call starts A as the current
        /// load and, while A is still loading, B as the next load. Once A is destroyed, a later
        /// call promotes B and starts C as next. The IsFinished checks keep Dequeue from running on
        /// an empty queue.
        /// </summary>
        public void CheckResources()
        {
            if( currentPage == null && currentAsset == null )
            {
                if( nextPage == null && nextAsset == null )
                {
                    if( IsFinished() )
                    {
                        return;
                    }

                    if( isAssetBundleManagerInitialized )
                    {
                        StartCoroutine( InstantiateCurrentGameObjectAsync( "cutscene/" + cutscenePackageName, PagesToLoad.Dequeue() ) );
                    }
                }
                else
                {
                    if( nextPage != null )
                    {
                        // Initialised and shown as AssignCurrentPage does; Advance has recorded
                        // previousBackingVolume already.
                        currentPage = nextPage;
                        currentPage.Init();
                        currentPage.gameObject.SetActive( true );
                        nextPage = null;
                    }
                }
            }

            // Checked again because the current-page load above may have taken the last name.
            if( IsFinished() )
            {
                return;
            }

            if( nextPage == null && nextAsset == null )
            {
                StartCoroutine( InstantiateNextGameObjectAsync( "cutscene/" + cutscenePackageName, PagesToLoad.Dequeue() ) );
            }
        }

        /// <summary>
        /// Finished means the queue is empty; IsComplete additionally needs no current load in
        /// flight and no page on screen.
        /// </summary>
        public bool IsFinished()
        {
            return PagesToLoad.Count == 0;
        }

        public bool IsComplete()
        {
            return IsFinished() && IsLoaded() && CurrentPage == null;
        }

        public bool IsLoaded()
        {
            return currentAsset == null;
        }

        public bool IsNextLoaded()
        {
            return nextAsset == null;
        }

        /// <summary>
        /// Both readiness checks need both loads idle, so clicks made while a page is loading are
        /// ignored.
        /// </summary>
        public bool ReadyForNextPage()
        {
            return IsLoaded() && IsNextLoaded() && CurrentPage != null && CurrentPage.IsPagePending();
        }

        public bool ReadyForNextPanel()
        {
            return IsLoaded() && IsNextLoaded() && CurrentPage != null && CurrentPage.CanAdvance();
        }

        public CutscenePage CurrentPage
        {
            get
            {
                return currentPage;
            }
        }

        /// <summary>
        /// Parenting with worldPositionStays false keeps the prefab's local layout relative to the
        /// manager. The outgoing page's easeVolumeTo is stored first, so the new page can ease from
        /// it.
        /// </summary>
        public void AssignCurrentPage( GameObject go )
        {
            if( go != null )
            {
                go.transform.SetParent( transform, false );

                var page = go.GetComponent<CutscenePage>();
                if( page != null )
                {
                    if( currentPage != null )
                    {
                        previousBackingVolume = currentPage.easeVolumeTo;
                    }

                    currentPage = page;
                    currentPage.Init();
                    currentPage.gameObject.SetActive( true );

                    return;
                }
            }

            Debug.LogError( "Unable to assign current page to GameObject " + ( go == null ? "UNDEFINED" : go.name + "; missing CutscenePage" ) );
        }

        public void AssignNextPage( GameObject go )
        {
            if( go != null )
            {
                go.transform.SetParent( transform, false );

                var page = go.GetComponent<CutscenePage>();
                if( page != null )
                {
                    nextPage = page;
                    // Kept hidden until CheckResources promotes it.
                    nextPage.gameObject.SetActive( false );

                    return;
                }
            }

            Debug.LogError( "Unable to assign next page to GameObject " + (go == null ? "UNDEFINED" : go.name + "; missing CutscenePage") );
        }

        /// <summary>
        /// Recentres the manager on the main camera's x and y while keeping its own z. A page whose
        /// last panel is revealed is destroyed and the preloaded page is promoted; otherwise the
        /// next panel is revealed. When nothing is ready the pending flag is dropped.
        /// </summary>
        public void Advance()
        {
            if( ReadyForNextPage() || ReadyForNextPanel() )
            {
                transform.position = new Vector3( Camera.main.transform.position.x,
                                                  Camera.main.transform.position.y,
                                                  transform.position.z );

                if( CurrentPage.IsPageDone() )
                {
                    previousBackingVolume = currentPage.easeVolumeTo;
                    Destroy( currentPage.gameObject );
                    currentPage = null;

                    CheckResources();
                    // Frees assets that nothing references anymore now that the page object is
                    // gone.
                    Resources.UnloadUnusedAssets();
                }
                else
                {
                    CurrentPage.Advance();
                }
            }
            else
            {
                advanceFlag = false;
            }
        }

        

        void Update()
        {
            if( !isAssetBundleManagerInitialized )
            {
                return;
            }

            // Runs every frame, so promotion and preloading do not wait for a beat.
            CheckResources();

            if( Input.GetMouseButtonDown( 0 ) )
            {
                OnClick();
            }

            if( CurrentPage )
            {
                // Eased from the previous page's target volume over the current page's own timer.
                SetBackingVolume( CurrentPage.GetBackingVolume( previousBackingVolume ) );
            }
        }

        public void OnClick()
        {
            // The OR keeps a flag that is already set until a beat consumes it.
            advanceFlag |= ReadyForNextPage() || ReadyForNextPanel();
        }

        /// <summary>
        /// Clears everything, loads still running included, so IsComplete turns true at once.
        /// </summary>
        public void Skip()
        {
            if( currentPage != null )
            {
                Destroy( currentPage.gameObject );
                currentPage = null;
            }

            if( nextPage != null )
            {
                Destroy( nextPage.gameObject );
                nextPage = null;
            }

            PagesToLoad.Clear();
            // Clearing these makes the identity checks in the running load coroutines fail, so
            // their results are dropped instead of instantiated.
            currentAsset = null;
            nextAsset = null;
        }

        /// <summary>
        /// Removes the same lazily created Beat from the ticker. Unity also calls a public Reset in
        /// the editor when the component is reset.
        /// </summary>
        public void Reset()
        {
            if( Ticker != null )
            {
                Ticker.UnregisterOnTick( Beat );
            }
        }

        /// <summary>
        /// Starts bundle initialisation only once; CheckResources waits on it.
        /// </summary>
        public void Start()
        {
            if( !DEBUG_ValidatePages() )
            {
                Debug.LogError( "Cutscene is all fucked up for some reason." );
            }
            else if( Debug.isDebugBuild )
            {
                Debug.Log( "Cutscene pages for " + gameObject.name + " validated." );
            }

            if( !isAssetBundleManagerInitialized )
            {
                StartCoroutine( Initialize() );
            }
        }

        protected void SetBackingVolume( float newVolume )
        {
        }

        public bool DEBUG_ValidatePages()
        {
            return true;
        }
    }
}
