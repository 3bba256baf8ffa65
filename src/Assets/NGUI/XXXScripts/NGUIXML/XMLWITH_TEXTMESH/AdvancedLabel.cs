/*
 * Displays label text with a Unity TextMesh in place of an NGUI UILabel, drawing atlas sprites and
 * color tags inline as rich text. Awake and every text update run CheckComponents. It makes sure a
 * local TextMesh exists and picks an atlas. While a UILabel is still on the object, it copies that
 * label's settings and destroys it. Setting text runs UpdateText, then SetMeshText, ConvertToRich
 * and UpdateOverflow; UpdateOverflow measures the built mesh, rescales fontRatio and calls
 * UpdateTextMeshData to reapply font, materials, pivot and the shadow child. ProcessedText is
 * shared state that makes some setters reapply unchanged values, and in edit mode Update reapplies
 * the serialized fields through SetData.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;


[ExecuteInEditMode]
public class XmlLabel : MonoBehaviour{


	/// <summary>
	/// Raw text as entered; literal backslash-n pairs become newlines only when read through the
	/// text property.
	/// </summary>
	public string mText   ;
	/// <summary>
	/// Rich-text form shown by the main TextMesh, built by ConvertToRich.
	/// </summary>
	internal string converted;
	/// <summary>
	/// Same as converted but with color tags removed, so the shadow mesh keeps its own effect
	/// color.
	/// </summary>
	string convertedStrip   ;	
	/// <summary>
	/// While false, the color, text and pivot setters run even for an unchanged value; the text
	/// setter sets it and edit-mode Update clears it.
	/// </summary>
	public bool ProcessedText    = false;


	
	public XmlAtlas atlas ;
	public TextMesh textMesh ;
	public TextMesh textMeshShadow ;

	[SerializeField] private Color mColor   = Color.white;
	/// <summary>
	/// Multiplies characterSize; UpdateOverflow lowers it to fit maxWidth and maxHeight, caps it at
	/// 1, and resets it to 1 for other overflow modes.
	/// </summary>
	public float fontRatio   = 1f;
	/// <summary>
	/// Extra scale for inline icon size in ConvertToRich, multiplied with fontSize and fontRatio.
	/// </summary>
	public float iconResizeKoef   = 1.0f;
	[SerializeField] public UILabel.Effect  mEffectStyle  ;
	[SerializeField] public Color mEffectColor   = Color.black;
	[SerializeField] public Vector2 mEffectDistance   = Vector2.one;
	[SerializeField] public UILabel.Overflow mOverflow   ;
	[SerializeField] public bool mEncoding   = true;
	[SerializeField] public NGUIText.SymbolStyle mSymbols  = NGUIText.SymbolStyle.Uncolored;
	

	[SerializeField]  public int mDepth   ;


	/// <summary>
	/// Maps bracket color tags to rich-text color tags with full alpha appended; ConvertToRich
	/// swaps each key in converted and removes it from convertedStrip. Keys are case-sensitive, so
	/// only the listed spellings convert.
	/// </summary>
	Dictionary<string, string> replacements = new Dictionary<string, string>()
	{
		{"[FF8800]","<color=#FF8800FF>"},
		{"[AAAAAA]","<color=#AAAAAAFF>"},
		{"[008000]","<color=#008000FF>"},
		{"[888888]","<color=#888888FF>"},
		{"[4CF8FF]","<color=#4CF8FFFF>"},
		{"[FFFFFF]","<color=#FFFFFFFF>"},
		{"[FF0000]","<color=#FF0000FF>"},		
		{"[00FF00]","<color=#00FF00FF>"},
		{"[FFFF00]","<color=#FFFF00FF>"},
		{"[ffffff]","<color=#ffffffff>"},
		{"[ff0000]","<color=#ff0000ff>"},		
		{"[00ff00]","<color=#00ff00ff>"},
		{"[ffff00]","<color=#ffff00ff>"},
		{"[-]", "</color>"}
	};

	[SerializeField]  public UIWidget.Pivot mPivot  = UIWidget.Pivot.Center;
	

	/// <summary>
	/// Fit limits used by UpdateOverflow, copied from a migrated UILabel's width and height.
	/// </summary>
	public int maxWidth      ;
	public int maxHeight     ;
	public int fontSize    = 48;
	public float lineSpacing    = 1.0f;
	/// <summary>
	/// Last measured text size in local units, from renderer bounds divided by lossy scale; width
	/// and height report it truncated to int.
	/// </summary>
	public float currentWidth   ;
	public float currentHeight   ;


	
	/// <summary>
	/// Keyed by raw text, holding the converted and stripped strings; cleared once it exceeds 20
	/// entries.
	/// </summary>
	Dictionary<string, KeyValuePair<string,string>> TextCache  = new Dictionary<string, KeyValuePair<string,string>>();

	
	#region Properties

	public Color color {
		get { return mColor; }
		set
		{			
			// A change reapplies mesh data, which pushes the color to the TextMesh and derives the
			// shadow's alpha from it.
			if (mColor != value || !ProcessedText) {
				mColor = value;
				UpdateTextMeshData();
			}
		}
	}





	public int depth {
		get { return mDepth; }
		set
		{
			if (mDepth != value) {
				mDepth = value;
				Debug.Log ("Setting depth->Z: " + mDepth);
				// Depth maps to negative local z, so a depth of 3 places the label at z = -3.
				transform.localPosition = new Vector3(  transform.localPosition.x, transform.localPosition.y, -mDepth);
			}
		}
	}


	public bool supportEncoding {
		get { return mEncoding;	}
		set
		{
			if (mEncoding != value)	{
				mEncoding = value;
				UpdateTextMeshData();
			}
		}
	}

	public NGUIText.SymbolStyle symbolStyle {
		get { return mSymbols; }
		set
		{
			if (mSymbols != value) {
				mSymbols = value;
				UpdateTextMeshData();
			}
		}
	}

	public UILabel.Overflow overflowMethod {
		get { return mOverflow; }
		set {
			if (mOverflow != value) {
				mOverflow = value;
				UpdateTextMeshData();
			}
		}
	}

	/// <summary>
	/// Style property
	/// </summary>

	public UILabel.Effect effectStyle {
		get	{ return mEffectStyle; }
		set	{
			if (mEffectStyle != value) {
				mEffectStyle = value;
				UpdateTextMeshData();
			}
		}
	}

	/// <summary>
	/// Color of the effect, if enabled.
	/// </summary>

	public Color effectColor {
		get { return mEffectColor; }
		set {
			// Mesh data is only reapplied when an effect is active, since with no effect there is
			// no shadow mesh using this color.
			if (!mEffectColor.Equals(value)) {
				mEffectColor = value;
				if (mEffectStyle != UILabel.Effect.None) {					
					UpdateTextMeshData();
				}
			}
		}
	}

	/// <summary>
	/// Effect distance in pixels.
	/// </summary>

	public Vector2 effectDistance {
		get {return mEffectDistance; }
		set {
			if (mEffectDistance != value) {
				mEffectDistance = value;
				UpdateTextMeshData();
			}
		}
	}


	public string text {
		// Turns two-character backslash-n sequences into real newlines; a null stored value reads
		// as empty.
		get {	return mText == null ? string.Empty : mText.Replace ("\\n", System.Environment.NewLine); }
		set	{
			// Unchanged text is still reconverted while ProcessedText is false, and the flag is
			// then set.
			if (mText != value || !ProcessedText) {
				mText = value;
				UpdateText();
				ProcessedText = true;
			}
		}
	}

	public UIWidget.Pivot pivot {
		get	{ return mPivot; }
		set {
			if (mPivot != value || !ProcessedText) {
				mPivot = value;
				UpdatePivot();
			}
		}
	}

	public int maxLineCount {
		get
		{
			Debug.Log ("Getting maxLineCount:");
			return 100;
		}
		set
		{
		}
	}

	public float alpha {
		get { return color.a; }
		set
		{
			// Goes through the color setter so mesh data is reapplied with the new alpha.
			Color c = color;
			c.a = value;
			color = c;
		}
	}

	public int width {
		get { return (int)(currentWidth); }
		set
		{
			Debug.Log ("Setting width:" + value);
		}
	}

	public int height {
		get { return (int)(currentHeight); }
		set
		{
			Debug.Log ("Setting height:" + value);
		}
	}

	#endregion

	void Update()
	{
		// Only in the editor outside play mode: SetData runs when no text set happened since the
		// last tick, then the flag is cleared so the next tick does the same.
		if(  Application.isEditor && !Application.isPlaying)
		{
			if(!ProcessedText)			
			{
				SetData();
			}
			ProcessedText = false;
		}
	}

	void SetData()
	{		
		 // Self-assignment through each property triggers its update logic; pivot, color and text
		 // run even when unchanged because ProcessedText is still false until text is set.
		 pivot = mPivot;
		color = mColor;
		text = mText;
		effectStyle = mEffectStyle;
		effectColor = mEffectColor;
		effectDistance = mEffectDistance;
		overflowMethod = mOverflow;
		supportEncoding = mEncoding;
		symbolStyle = mSymbols;
		depth = mDepth;
		UpdateText();
	}

	void OnEnable()
	{
		UpdateText();
	}
	void Awake (){
		CheckComponents();
	}


	void CheckComponents ()
	{
		
		// A TextMesh reference that is not on this object is discarded along with its game object
		// and any shadow, so the label ends up with a TextMesh on its own object.
		if (textMesh != null && transform.GetComponent<TextMesh>() == null) {
			NGUITools.DestroyImmediate (textMesh.gameObject);
			if (textMeshShadow != null){
				NGUITools.DestroyImmediate (textMeshShadow.gameObject);
			} 
			textMesh = null;
			textMeshShadow = null;
		}
		
		if (textMesh == null) {
			textMesh = transform.GetComponent<TextMesh>();
		}
		if (textMesh == null) {
			textMesh = gameObject.AddComponent<TextMesh>();
		}
		
		CheckAtlas ();
		
		// Runs on every CheckComponents call but only acts while a UILabel remains on the object.
		ConvertLabelToXml();
	}

	void ConvertLabelToXml()
	{
		UILabel oldLabel = GetComponent<UILabel>();
		if (oldLabel != null) {
			// Settings are copied through the setters, each reapplying mesh data, before the
			// UILabel is destroyed at the end.
			effectStyle = oldLabel.effectStyle;
			effectColor = oldLabel.effectColor;
			effectDistance = oldLabel.effectDistance;
			
			overflowMethod = oldLabel.overflowMethod;
			
			maxWidth = oldLabel.width;
			maxHeight = oldLabel.height;
			depth = oldLabel.depth;
			supportEncoding = oldLabel.supportEncoding;
			symbolStyle = oldLabel.symbolStyle;
			pivot = oldLabel.pivot;
			color = oldLabel.color;
			 fontSize = oldLabel.fontSize;
			// A positive PrefFontSize takes precedence over the label's fontSize.
			if( oldLabel.PrefFontSize > 0)
			{				
				fontSize = oldLabel.PrefFontSize;
			} else {
				fontSize = oldLabel.fontSize;
		   	}
			// Existing text on this component is kept; the UILabel's text is copied only when none
			// is set.
			if(text == string.Empty)
			{
				text = oldLabel.text;
			}
				
			NGUITools.DestroyImmediate(oldLabel);			
		}
	}

	void UpdateTextMeshData(){
		if (textMesh == null) {
			Debug.LogWarning("textMesh is null!");
			return;
		}

		// Without an atlas, inline encoding is turned off, which also disables rich text and the
		// second material below.
		if (atlas != null) {
			textMesh.font = atlas.DefaultFont;			
		} else {
			supportEncoding = false;
		}				
		textMesh.color = color;		
		textMesh.fontSize = fontSize;
		textMesh.lineSpacing = lineSpacing;
		
		// Final character size is this constant times fontRatio; with fontRatio 0.5 it is 3.86.
		float ratio = 7.72f;
		textMesh.characterSize = ratio * fontRatio;
		
		UpdatePivot ();
		
		Material[] materials;
		// With encoding, the renderer gets the atlas material as a second material next to the
		// font material.
		if (supportEncoding) {
			materials = new Material[] { textMesh.font.material, atlas.material };
		} else {
			materials = new Material[] { textMesh.font.material };
		}			
		
		textMesh.renderer.materials = materials;
		textMesh.renderer.castShadows = false;
		textMesh.renderer.receiveShadows = false;
		textMesh.richText = supportEncoding;						
		
		// Shadow and Outline share one child TextMesh offset from the main one; any other style
		// destroys that child.
		if (effectStyle == UILabel.Effect.Shadow || effectStyle == UILabel.Effect.Outline) {
			if (textMeshShadow == null) {
				GameObject go = new GameObject ();
				go.layer = gameObject.layer;
				textMeshShadow = go.AddComponent<TextMesh>();
				textMeshShadow.name = name + "TextMeshShadow";
				textMeshShadow.transform.parent = textMesh.transform;
				
				textMeshShadow.transform.localScale = Vector3.one;
				textMeshShadow.transform.localPosition = Vector3.zero;
				textMeshShadow.offsetZ = 0.5f;
			}
			
			Color effectCol = effectColor;
			// Shadow alpha follows the label: effect alpha 1 with label alpha 0.5 gives 0.5.
			effectCol.a *= textMesh.color.a;
			
			textMeshShadow.lineSpacing = textMesh.lineSpacing;			
			textMeshShadow.color = effectCol;
			
			textMeshShadow.fontSize = textMesh.fontSize;
			textMeshShadow.anchor = textMesh.anchor;
			textMeshShadow.alignment = textMesh.alignment;
			textMeshShadow.characterSize = textMesh.characterSize;			
			textMeshShadow.font = textMesh.font;
			textMeshShadow.richText = textMesh.richText;
			
			if (effectStyle == UILabel.Effect.Outline) {
				// Outline is drawn as a bold copy at the effect offset.
				textMeshShadow.fontStyle = FontStyle.Bold;
			} else {
				textMeshShadow.fontStyle = textMesh.fontStyle;
			}			
			textMeshShadow.renderer.sharedMaterials = textMesh.renderer.sharedMaterials;
			textMeshShadow.renderer.castShadows = false;
			textMeshShadow.renderer.receiveShadows = false;				
			
			// The y distance is negated, so a positive value moves the shadow down.
			textMeshShadow.transform.localPosition = new Vector2(effectDistance.x, -effectDistance.y);
		} else {
			if (textMeshShadow != null) {
				NGUITools.DestroyImmediate (textMeshShadow.gameObject);
				textMeshShadow = null;
			}
		}
		
	}
	
	void UpdateOverflow ()
	{			
		// Bounds are world-space and reflect the current fontRatio, so dividing by lossy scale
		// gives local size and multiplying fontRatio by the fit factor moves it toward a fit.
		Bounds bounds = textMesh.renderer.bounds;
		
		float textWidth = bounds.max.x - bounds.min.x;
		float textHeight = bounds.max.y - bounds.min.y;				
		
		// Empty text gives zero-size bounds and leaves fontRatio and mesh data untouched.
		if (textWidth > 0 && textHeight > 0) {
			
			float ratioX = 1.0f / textMesh.transform.lossyScale.x;
			float ratioY = 1.0f / textMesh.transform.lossyScale.y;
			currentWidth = textWidth * ratioX;
			currentHeight = textHeight * ratioY;

			if (overflowMethod == UILabel.Overflow.ShrinkContent || overflowMethod == UILabel.Overflow.ResizeHeight) {		
				// Example: maxWidth 200 over a measured width of 400 gives 0.5. ShrinkContent also
				// checks height, where maxHeight 100 over 50 gives 2, so 0.5 wins and a fontRatio
				// of 1 becomes 0.5. ResizeHeight uses width alone.
				float widgetSizeX = maxWidth / currentWidth;
				
				if (overflowMethod != UILabel.Overflow.ResizeHeight) {
					widgetSizeX = Mathf.Min (widgetSizeX, maxHeight / currentHeight);
				}
				
				// Capped at 1, so fitting only ever shrinks below the base size.
				fontRatio = Math.Min (1f, fontRatio * widgetSizeX);
				
				
			} else {
				fontRatio =  1.0f;
			}
			
			UpdateTextMeshData();
		}
		
	}

	void UpdatePivot ()
	{
		if (textMesh != null) {
			// The horizontal part of the pivot sets line alignment; the full pivot sets the anchor
			// in the next switch.
			switch (pivot) {
			case UIWidget.Pivot.BottomLeft:
			case UIWidget.Pivot.Left:
			case UIWidget.Pivot.TopLeft:
				textMesh.alignment = TextAlignment.Left;						
				break;
				
			case UIWidget.Pivot.Top:
			case UIWidget.Pivot.Center:
			case UIWidget.Pivot.Bottom:
				textMesh.alignment = TextAlignment.Center;				
				break;
				
			case UIWidget.Pivot.BottomRight:
			case UIWidget.Pivot.Right:
			case UIWidget.Pivot.TopRight:
				textMesh.alignment = TextAlignment.Right;				
				break;
			}
			switch (pivot) {
			case UIWidget.Pivot.TopLeft:
				textMesh.anchor = TextAnchor.UpperLeft;
				break;
			case UIWidget.Pivot.Top:
				textMesh.anchor = TextAnchor.UpperCenter;
				break;
			case UIWidget.Pivot.TopRight:
				textMesh.anchor = TextAnchor.UpperRight;
				break;
			case UIWidget.Pivot.Left:
				textMesh.anchor = TextAnchor.MiddleLeft;
				break;
			case UIWidget.Pivot.Center:
				textMesh.anchor = TextAnchor.MiddleCenter;
				break;
			case UIWidget.Pivot.Right:
				textMesh.anchor = TextAnchor.MiddleRight;
				break;
			case UIWidget.Pivot.BottomLeft:
				textMesh.anchor = TextAnchor.LowerLeft;
				break;
			case UIWidget.Pivot.Bottom:
				textMesh.anchor = TextAnchor.LowerCenter;
				break;
			case UIWidget.Pivot.BottomRight:
				textMesh.anchor = TextAnchor.LowerRight;
				break;
			}				
			// Keeps an existing shadow aligned with the main text.
			if (textMeshShadow != null) {
				textMeshShadow.anchor = textMesh.anchor;
				textMeshShadow.alignment = textMesh.alignment;
			}			
		} else {
			Debug.LogWarning ("cannot set pivot - meshtext is null");
		}
		
	}

	/// <summary>
	/// Components are checked first so conversion and measuring have a TextMesh and an atlas.
	/// </summary>
	void UpdateText()
	{		
		CheckComponents();
		
		SetMeshText();

	}





	void ConvertToRich(){
		// A missing atlas forces encoding off, so the raw text is shown unchanged.
		if (atlas == null) {
			Debug.LogWarning ("Atlas not found for label:" + name + " text: " + text);
		   supportEncoding = false;			

		} 
		if (!supportEncoding) {
			converted = text;
			convertedStrip = text;
			return;
		}

		KeyValuePair<string,string> cachedValue ;
		// A cache hit returns early and skips both symbol and color conversion.
		if( TextCache.TryGetValue( text , out cachedValue) ){
			converted = cachedValue.Key;
			convertedStrip = cachedValue.Value;
			return;
		}
		
		// Icon size, e.g. fontSize 48, iconResizeKoef 1 and fontRatio 0.5 give 24.
		float fs = (float)(textMesh.fontSize  * iconResizeKoef * fontRatio);
		
		if (symbolStyle != NGUIText.SymbolStyle.None) {
						
						
			StringBuilder sb = new  StringBuilder(text.Length*2);	
		int i = 0;
			
			// In 'a[x]b' the block '[x]' is replaced by the atlas quad markup when GetSymbol finds
			// it, and otherwise copied as is; an unclosed '[' copies the rest of the text.
			while ( true ) {
				int x = text.IndexOf('[', i);
				if (x == -1){
					sb.Append(text.Substring(i));	
					break;
				}
				sb.Append(text.Substring(i , x-i));					
				
				int j = text.IndexOf(']', x + 1);				
				if (j == -1){
					sb.Append(text.Substring(x));
					break;
				}
				string textBlock = text.Substring(x , j - x + 1);
				BMSymbol symbol =  atlas.GetSymbol(textBlock);
				
				if (symbol != null){					
					string texLetterData = atlas.GetSpriteDimensionsForQuad(symbol.spriteName, fs , symbolStyle);					
					sb.Append(  texLetterData);					
				} else {
					sb.Append(textBlock);					
				}
				
				i = j + 1;
			}
			converted = sb.ToString();
			

		} else {			
			converted = text;		
		}

		
		// convertedStrip starts from the same symbol-converted string, then color tags left in the
		// text are converted in one copy and stripped from the other.
		convertedStrip = converted;
		// Truncated, so an alpha of 0.5 gives 127.
		int alpha255 = (int) ( alpha * 255);
		foreach (KeyValuePair<string,string> kvp in replacements) {
			converted = converted.Replace(kvp.Key , ApplyHexAlpha(kvp.Value , alpha255 ));
			convertedStrip = convertedStrip.Replace(kvp.Key, string.Empty);
		}

		// Add cannot meet a duplicate key here, because a cache hit has already returned.
		if (TextCache.Count > 20) {
			TextCache.Clear();						
		}

		converted += "<material=2></material>";
		
		convertedStrip += "<material=2></material>";
		TextCache.Add(text, new KeyValuePair<string, string>(converted, convertedStrip));								 				
	}

	string ApplyHexAlpha(string value, int alpha255)
	{
		// Below full alpha, the lowercased tag's 'ff' before '>' becomes the two-digit hex alpha,
		// so 127 turns '<color=#FF8800FF>' into '<color=#ff88007f>'; closing tags contain no 'ff>'
		// and stay as they are.
		if (alpha255 < 255) {
				string hex = alpha255.ToString("x2");
				value = value.ToLower().Replace("ff>", hex + ">");
		}
		return value;
	}

	void SetMeshText()
	{		
		ConvertToRich();
		
		// The main mesh gets the color tags and the shadow gets the stripped text, so the shadow
		// keeps its own color.
		textMesh.text = converted;
		if (textMeshShadow != null) {
			textMeshShadow.text = convertedStrip;
		}
		
		// Measuring after the text is assigned lets overflow see the new mesh bounds.
		UpdateOverflow();
	}

	public void CheckAtlas()
	{
		if (atlas == null) {
			// Falls back to the shared XmlAtlas.lastAtlas.
			if (XmlAtlas.lastAtlas != null) {
				SetAtlas( XmlAtlas.lastAtlas);					
			} else {
				Debug.LogWarning("No atlas found for sprite");
			}
		}		
	}
	
	public void SetAtlas(XmlAtlas pickedAtlas)
	{
		atlas = pickedAtlas;
		// Also records it as the shared default that CheckAtlas gives to labels without an atlas.
		XmlAtlas.lastAtlas = atlas;
	}

}
