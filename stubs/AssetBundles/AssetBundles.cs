// Stand-in for the AssetBundleManager plug-in, written from the game's calls. No bundle files are read:
// an asset "<assetName>" of bundle "<bundleName>" is the object that Resources serves under the path
// "<bundleName>/<assetName>" (registered prefabs or files of the Resources folder). Every operation is
// complete as soon as it is made.
using System;
using System.Collections;
using UnityEngine;
using Object = UnityEngine.Object;

namespace AssetBundles
{
    public abstract class AssetBundleLoadOperation : IEnumerator
    {
        public object Current => null;
        public bool MoveNext() => !IsDone();
        public void Reset() { }
        public abstract bool IsDone();
    }

    public class AssetBundleLoadManifestOperation : AssetBundleLoadOperation
    {
        public override bool IsDone() => true;
    }

    public class AssetBundleLoadAssetOperation : AssetBundleLoadOperation
    {
        readonly Object asset;

        internal AssetBundleLoadAssetOperation(Object asset) { this.asset = asset; }

        public override bool IsDone() => true;
        public T GetAsset<T>() where T : Object => asset as T;
    }

    public class AssetBundleManager : MonoBehaviour
    {
        public static string BaseDownloadingURL { get; set; } = "";

        public static string GetStreamingAssetsPath() => Application.dataPath + "/StreamingAssets";
        public static void SetSourceAssetBundleURL(string absolutePath) { BaseDownloadingURL = absolutePath; }
        public static AssetBundleLoadManifestOperation Initialize() => new AssetBundleLoadManifestOperation();

        public static AssetBundleLoadAssetOperation LoadAssetAsync(string assetBundleName, string assetName, Type type)
        {
            Object asset = Resources.Load(assetBundleName + "/" + assetName, type);
            if (asset == null) Debug.LogWarning("AssetBundle stand-in: no asset " + assetBundleName + "/" + assetName);
            return new AssetBundleLoadAssetOperation(asset);
        }
    }
}
