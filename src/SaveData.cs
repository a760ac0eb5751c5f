/*
 * Keeps saved values in a Hashtable, writes them to an encrypted file under
 * Application.persistentDataPath and reads them back with a type-restricted deserializer. Save
 * writes only when isDirty is set, through a temporary file that replaces the real one once
 * encryption and serialization succeed. Load compares the table's key-hash checksum and stored
 * version with the subclass's ChecksumID and Version. Recognized older saves are copied aside and
 * rebuilt by BuildFromOldVersion, and anything else is replaced with a fresh table from Construct.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections;
using System.Security.Cryptography;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

/** @class SaveData
* @brief Stores versioned values in a Hashtable and saves them encrypted to disk.
* 
* Each child class gives the version, the expected checksum and the filename.
* Saves from recognized older versions are rebuilt through BuildFromOldVersion.
* 
*/
public abstract class SaveData
{
    public abstract int Version   { get; }  // Used to determine if the Hashtable is valid  
    public abstract uint ChecksumID { get; }  // Used to determine if the Hashtable is valid  
    public abstract string Filename { get; }  // Used to determine the filename

    // Backwards Compatibility Support... MUST be implemented in all child classes!
    protected abstract void BuildFromOldVersion( ref Hashtable oldVariables );

    [SerializeField]
	protected Hashtable variables = new Hashtable();

	/// <summary>
	/// Reserved key: the version lives in the table itself, so it counts toward the checksum like
	/// any other key.
	/// </summary>
	protected const string versionStr = "Version";

	// Disk serialization constants
	private readonly byte[] KEY = new byte[] { 
		0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 
		0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 
		0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 
		0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00
	};
	/// <summary>
	/// Every save file gets this extension, and ClearSave deletes by it.
	/// </summary>
	private const string FILETYPE = "sav";

	/// <summary>
	/// Set by Construct and the SavedVersion setter; Save writes only while it is set and clears it
	/// afterwards.
	/// </summary>
	protected bool isDirty;

	// Only the save's own types may be read back: its Hashtable and the strings, numbers and
	// arrays of them that it holds; anything else makes BindToType throw.
	private sealed class SaveDataBinder : SerializationBinder
	{
		public override Type BindToType( string assemblyName, string typeName )
		{
			Type type = Type.GetType( typeName + ", " + assemblyName, false );
			// Arrays are judged by element type, e.g. string[] and int[] pass but object[] throws;
			// an unresolvable name gives null and throws too.
			Type element = ( type != null && type.IsArray ) ? type.GetElementType() : type;
			if( element != null && ( element == typeof(Hashtable) || element == typeof(string) || element.IsPrimitive ) ) {
				return type;
			}
			throw new SerializationException( "Unexpected type in save: " + typeName );
		}
	}


	/// <summary>
	/// Construct runs from the base constructor, so an override runs before the subclass
	/// constructor body has set anything.
	/// </summary>
	public SaveData()
	{
		Construct();
	}

	protected int SavedVersion {
		get {
			// -1 marks a missing version, e.g. when a failed load left variables null; the stored
			// value must be a boxed int or the cast throws.
			return( variables == null || !variables.ContainsKey( versionStr ) ) ?
				-1 : (int)variables[versionStr];
		}
		set {
			variables[ versionStr ] = value;
			isDirty = true;
		}
	}

	public T Get<T>( string name )
	{
		// A missing key yields null, which casts to null for reference types and throws for value
		// types; a boxed value must match T exactly, so an int read as long throws.
		return (T) variables[name];
	}

	protected virtual void Construct()
	{
		// Add throws on an existing key, so Construct must only run on an empty table, as
		// ResetData and Load ensure.
		variables.Add( versionStr, Version );
		isDirty = true; // Always save version number
	}

	/// <summary>
	/// XOR of key hash codes only: values and order do not count, an empty table gives 0, and key
	/// hashes 0x0000000F and 0x00000003 give 0x0000000C.
	/// </summary>
	public UInt32 GetChecksum()
	{
		// Calc Checksum
		UInt32 sum = 0;
		if( variables != null ) {
			IDictionaryEnumerator varEnumerator = variables.GetEnumerator();
			while( varEnumerator.MoveNext() ) {
				if( varEnumerator.Key != null ) {
					sum ^= (UInt32)varEnumerator.Key.GetHashCode();
				}
			}
		}
		return sum;
	}

	public void ResetData()
	{
		if( variables == null ) {
			variables = new Hashtable();
		}
		else {
			variables.Clear();
		}
		Construct();
	}


	//============
	// Static Functions
	//============
	
	public static void ClearSave()
	{
		// The pattern also matches other SaveData files and leftover _TEMP files, so every save is
		// removed.
		string[] files = Directory.GetFiles( Application.persistentDataPath, "*."+FILETYPE );
		foreach( var file in files ) {
			File.Delete( file );
		}

		GameStateManager.Log ("SaveData cleared.", null );
	}


	
	//============
	// Public Functions
	//============
	
	public void Save()
	{
		if( isDirty ) {
			GameStateManager.Log ("SaveData saved.", null );
			Save( variables, Filename );
		}
		else {
			GameStateManager.Log ("SaveData not saved; data was not dirtied.", null );
		}
		// Cleared even when writing failed, since Save<T> catches its errors instead of throwing.
		isDirty = false;
	}

	// Disk stuff
	protected void Save<T>( T data, string filename )
	{
		string filepath     = Application.persistentDataPath+ "/" + filename + "."+FILETYPE;
		string filepathTEMP = Application.persistentDataPath+ "/" + filename + "_TEMP."+FILETYPE;

		bool success = false;

		BinaryFormatter bf = new BinaryFormatter();
		
		using (RijndaelManaged rm = new RijndaelManaged())
		{
			try
			{
				using (FileStream fs = File.Create( filepathTEMP )) // Only write a file if it's 100% successful.
				{
					// A new random IV per save is written unencrypted ahead of the ciphertext;
					// Load<T> reads it back from the first 16 bytes.
					rm.GenerateIV();
					try {
						fs.Write(rm.IV, 0, rm.IV.Length);

						using (CryptoStream cs = new CryptoStream(fs, rm.CreateEncryptor(KEY, rm.IV), CryptoStreamMode.Write))
						{
							try {
								bf.Serialize( cs, data );
	                      		success = true;
							}
							catch( SerializationException err ) {
								GameStateManager.LogError( "Unable to serialize file!\nError: " + err.Message );
							}
							catch( System.Security.SecurityException err ) {
								GameStateManager.LogError( "Missing security trying to serialize file!\nError: " + err.Message );
							}
							finally {
							    // Closing the CryptoStream writes the final padded block; without
							    // it the ciphertext ends short and cannot be decrypted.
							    cs.Close();
							}
						}
					}
					catch( Exception e ) {
						success = false;
						GameStateManager.LogError( "Error trying to write salt to FileStream for file \""+filepathTEMP+"\"; \nError: \n" + e.ToString() + "\n" + e.Message ); 
					}
					finally {
						fs.Close();
					}
				}
			}
			catch( Exception e ) {
				success = false;
				GameStateManager.LogError( "Error trying to Create FileStream for file \""+filepath+"\"; \nError: \n" + e.ToString() + "\n" + e.Message ); 
			}
            
			// Clears the key and IV held by the algorithm object.
			rm.Clear();
		}

		// Everything saved, save to the real filepath!
		if( success ) {
			try {
				// File.Move throws when the target exists, so the old file is deleted first;
				// Delete does nothing when it is missing.
				File.Delete( filepath );
				File.Move( filepathTEMP, filepath );
			}
			catch( Exception e ) {
				GameStateManager.LogError( "Oh DANG this is bad news, trubs moving from filepathTEMP -> filepath!  Reason: " + e.Message );
			}
		}
	}
	
	public void Load()
	{
		// variables becomes null when the file is missing or unreadable; GetChecksum then gives 0
		// and SavedVersion -1.
		Load( Filename, out variables );

        var checksum = GetChecksum();
        // Both must match the subclass; either mismatch sends the data to the rebuild or reset
        // path.
        if (ChecksumID != checksum || Version != SavedVersion)
        {
            GameStateManager.LogWarning("ChecksumID[0x" + ChecksumID.ToString("X8") + "] != GetChecksum[0x" + checksum.ToString("X8") + "]");

            if( SaveDataV00.MatchesOldVersion( checksum, SavedVersion )
            ||  SaveDataV01.MatchesOldVersion( checksum, SavedVersion )) {

                // Do backwards compatibility building...
                Hashtable oldVars = new Hashtable();

                Debug.Log( "Checksum matches for version " + SavedVersion + "... Handling Backwards Compatibility... Deep Copying:" );
                // The old values are copied out because variables is about to be replaced by a
                // fresh table from Construct.
                IDictionaryEnumerator varEnumerator = variables.GetEnumerator();
                while( varEnumerator.MoveNext() ) {
                    Debug.Log( "Adding " + varEnumerator.Key + ": " + varEnumerator.Value );
                    oldVars.Add( varEnumerator.Key, varEnumerator.Value );
                }
                Debug.Log( "Clearing old Hashtable, initing it to base." );
                variables = new Hashtable();
                Construct();

                Debug.Log( "Handling backwards compatibility..." );
                // The subclass reads oldVars and writes converted values into the fresh table.
                BuildFromOldVersion( ref oldVars );
                Debug.Log( "Backwards Compatibility Complete!\n" + this.ToString() );
            }
            else {
                GameStateManager.LogWarning("Clearing old Hashtable.  NOT a recognized checksum / version [" + checksum + " : V" + SavedVersion + "]");
                variables = new Hashtable();
                Construct();
            }
        }
		// Clean after loading, even after a rebuild or reset, so those changes are written only
		// once something marks the data dirty.
		isDirty = false;
	}

	protected void Load<T>( string filename, out T data )
	{
		byte[] salt = new byte[16];

		string filepath = Application.persistentDataPath+ "/" + filename+"."+FILETYPE;

		if( File.Exists( filepath ) )
		{
			try {
				BinaryFormatter bf = new BinaryFormatter();
				bf.Binder = new SaveDataBinder();
	            using (RijndaelManaged rm = new RijndaelManaged())
	            {
					using (FileStream fs = File.OpenRead(filepath))
					{
						// The first 16 bytes are the IV written by Save<T>, used here as the
						// decryption IV.
						fs.Read (salt, 0, salt.Length);
						long newPos = fs.Seek (salt.LongLength, SeekOrigin.Begin);
						if( newPos != salt.LongLength ) {
							GameStateManager.LogError("Error loading file!  NewPos != salt.Length: " + newPos + "!=" +salt.Length, null);
							data = default(T);
						}
						else {
							string saltString = "{";
							for( int i = 0; i < salt.Length; ++i ) {
								saltString += ((i > 0) ? ", " : string.Empty ) + salt[i].ToString("x");
							}
							saltString += "}";
							
							using (CryptoStream cs = new CryptoStream(fs, rm.CreateDecryptor( KEY, salt), CryptoStreamMode.Read))
							{
								// The binder rejects types other than Hashtable, strings,
								// primitives and arrays of them, throwing into the catch below.
								data = (T)bf.Deserialize( cs );
								cs.Close();
							}
						}
						fs.Close ();
					}
					rm.Clear ();
				}
			}
			catch( Exception e ) {
				GameStateManager.LogError("Unable to save file; Reason:" + e.Message);
				// Any read, decrypt or cast failure yields default(T), which is null for a
				// Hashtable.
				data = default(T);
			}

			Debug.Log(ToString()); 
		}
		else {
			data = default(T);
		}
	}
}
