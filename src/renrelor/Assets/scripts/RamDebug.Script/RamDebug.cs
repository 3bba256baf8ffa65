/*
 * A persistent debug panel whose buttons free unused assets, force a managed garbage collection,
 * or log the loaded textures, audio clips, GameObjects or all objects. The first component to wake
 * is stored in the static field, and later copies remove themselves. Each listing queries
 * Resources.FindObjectsOfTypeAll and builds a dictionary of a size or count per key. It then sorts
 * the keys from largest to smallest value and writes the whole report as one Debug.Log entry.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class RamDebug : MonoBehaviour {
	
	/// <summary>
	/// Holds the first component to wake, so that later copies can detect the existing one.
	/// </summary>
	static private RamDebug instance;
	
	void Awake() {
		if(instance == null) {
			instance = this ;
		}else {
			// Destroys only this component, not its game object.
			Destroy(this);
		}
	}
	
	void Start() {
	      // Keeps the whole game object, with its other components, alive across scene loads.
	      DontDestroyOnLoad(gameObject);
	  }
	
	/// <summary>
	/// Each button returns true only on the GUI event in which it is clicked, so each action runs
	/// once per click.
	/// </summary>
	void OnGUI() {
		if ( GUILayout.Button("Unload Unused Assets")) {
			Resources.UnloadUnusedAssets();
		}
		
		if ( GUILayout.Button("Mono Garbage Collect")) {
			System.GC.Collect();
		}
		
		if ( GUILayout.Button("List Loaded Textures")) {
			ListLoadedTextures();
		}
		
		if ( GUILayout.Button("List Loaded Sounds")) {
			ListLoadedAudio();
		}
		
		if ( GUILayout.Button("List Loaded GameObjects")) {
			ListLoadedGameObjects();
		}
		
		if ( GUILayout.Button("List Objects")) {
			ListObjects();
		}
		
	}
	
	void ListLoadedTextures() {
		UnityEngine.Object[] textures = Resources.FindObjectsOfTypeAll(typeof(Texture));
		Dictionary<Texture, int> sizes = new Dictionary<Texture, int>();
		List<Texture> tl = new List<Texture>();
		for ( int i=0;i<textures.Length;++i) {
			Texture t = (Texture) textures[i];
			// Pixel count only, so a 512x256 texture scores 131072 whatever its format or mipmaps.
			sizes.Add( t, t.width*t.height );
			tl.Add( t );
		}
    // Subtracting x from y gives descending order: 131072 against 65536 is negative, so the larger
    // texture comes first.
    tl.Sort((Texture x, Texture y) => { return sizes[y] - sizes[x]; });	
		StringBuilder sb = new StringBuilder();
		foreach ( Texture t in tl ) {
			sb.AppendFormatLine("{0} {1}x{2}", t.name, t.width, t.height);
		}
		Debug.Log(sb.ToString());
		// The second entry is the raw number of textures found.
		Debug.Log(textures.Length);
	}
	
	void ListLoadedAudio() {
		UnityEngine.Object[] sounds = Resources.FindObjectsOfTypeAll(typeof(AudioClip));
		Dictionary<string, float> length = new Dictionary<string, float>();
		List<string> soundNames = new List<string>();
		for ( int i=0;i<sounds.Length;++i) {
			AudioClip cur = (AudioClip) sounds[i] ;
			// Clips without a name are skipped. A repeated name overwrites the stored length and
			// is added to the list once per clip.
			if ( cur.name == String.Empty ) continue;
			length[cur.name] = cur.length ;
			soundNames.Add( cur.name );
		}
		StringBuilder sb = new StringBuilder();
		// The difference is scaled by 100 and truncated, so ordering resolves to 0.01 s. For 1.2 s
		// against 2.5 s, 100*(1.2-2.5) = -130 puts 2.5 s first, while 3.456 against 3.45 gives 0
		// and counts as equal.
		soundNames.Sort((string x, string y)=>{ return (int) (100*(length[y] - length[x])); });
		foreach ( string name in soundNames ) {
			sb.AppendFormatLine("{0} {1}", name, length[name]);
		}
		Debug.Log(sb.ToString());
		// This count includes the unnamed clips skipped above.
		Debug.Log(sounds.Length);
	}

	void ListLoadedGameObjects() {
		UnityEngine.Object[] objs = Resources.FindObjectsOfTypeAll(typeof(GameObject));
		Dictionary<string, int> count = new Dictionary<string, int>() ;
		Debug.Log("Total object count = " + objs.Length) ;
		for ( int i=0;i<objs.Length;++i) {
			string name = objs[i].name;
			// Counts GameObjects per name, so that same-named instances are grouped.
			if( !count.ContainsKey( name ) ) {
				count.Add( name, 0 );
			}
			count[ name ] += 1; 
		}
		List<string> names = new List<string>();
		foreach ( var kv in count ) {
			names.Add( kv.Key );
		}		
		names.Sort((string x, string y)=>{ return count[y] - count[x]; });
		StringBuilder sb = new StringBuilder();
		foreach ( string name in names ) {
			sb.AppendFormatLine("{0} {1}", name, count[name]);
			// Rescans every object for each distinct name, so the cost grows with names times
			// objects.
			for ( int i=0;i<objs.Length;++i) {
				string cur = objs[i].name ;
				if ( cur == name ) {
					string str = string.Empty ;
					// Walks from the object up to its root, prepending each name, so the line
					// reads root first: " -> Root -> Child -> Obj".
					for ( Transform tr = (objs[i] as GameObject).transform; tr != null; tr = tr.parent ) {
						str = " -> " + tr.name + str ;
					}
					sb.AppendFormatLine("\t{0}", str );
				}
			}
		}
		Debug.Log(sb.ToString());
		
	}
	
	void ListObjects() {
		UnityEngine.Object[] objs = Resources.FindObjectsOfTypeAll(typeof(UnityEngine.Object));
		Dictionary<string, int> count = new Dictionary<string, int>() ;
		Debug.Log("Total object count = " + objs.Length) ;
		for ( int i=0;i<objs.Length;++i) {
			// The key joins the name and the type name, so a texture and a material that share a
			// name, such as "Hero Texture2D" and "Hero Material", are counted separately.
			string name = objs[i].name + " " + objs[i].GetType().Name;
			if( !count.ContainsKey( name ) ) {
				count.Add( name, 0 );
			}
			count[ name ] += 1; 
		}
		List<string> names = new List<string>();
		foreach ( var kv in count ) {
			names.Add( kv.Key );
		}		
		names.Sort((string x, string y)=>{ return count[y] - count[x]; });
		StringBuilder sb = new StringBuilder();
		foreach ( string name in names ) {
			sb.AppendFormatLine("{0} {1}", name, count[name]);
		}
		Debug.Log(sb.ToString());
	}	
}
