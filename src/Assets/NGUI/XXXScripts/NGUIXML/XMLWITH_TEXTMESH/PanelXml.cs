/*
 * Pushes one alpha value to every XmlSprite and XmlLabel under this object and maps depth to
 * negative local z. The child lists are refilled from GetComponentsInChildren whenever they are
 * empty or processed is false, so while processed stays false each read rescans the hierarchy.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

[ExecuteInEditMode]
public class XmlPanel : MonoBehaviour
{
    [SerializeField, HideInInspector]
	protected int mDepth = 0;

	public bool processed = false;
	public List <XmlSprite> _xmlSprites  = new List<XmlSprite>();
	
	public List <XmlLabel> _xmlLabels	 = new List<XmlLabel>();

	public List <XmlSprite> xmlSprites {
		get {			
			if ( _xmlSprites == null || _xmlSprites.Count == 0 || !processed) {	
				_xmlSprites.Clear ();				
				XmlSprite[] aux = gameObject.GetComponentsInChildren<XmlSprite>();
				foreach(XmlSprite item in aux){
				_xmlSprites.Add(item);
				}
			}
			return _xmlSprites;
		}
	}

	public List <XmlLabel> xmlLabels {
		get {			
			if ( _xmlLabels == null || _xmlLabels.Count == 0 || !processed) {			
				_xmlLabels.Clear ();				
				XmlLabel[] aux = gameObject.GetComponentsInChildren<XmlLabel>();
				foreach(XmlLabel item in aux){
					_xmlLabels.Add(item);
				}
			}
			return _xmlLabels;
		}
	}


	[SerializeField]    public float mAlpha = 1.0f;

	#region Properties

	public int depth {
		get { return mDepth; }
		set
		{
			if (mDepth != value) {
				mDepth = value;
                Debug.Log("Setting depth->Z");
				transform.localPosition = new Vector3( transform.localPosition.x, transform.localPosition.y, -mDepth);
			}
		}
	}


	public float alpha		{
		get { return mAlpha;}
		set		{			
			float newAlpha = Mathf.Clamp01(value);			
			// The value is clamped to 0..1 first, so 1.5 becomes 1. Changes under 0.0001 are
			// ignored unless processed is false, which forces the push to the children.
			if ( Math.Abs(mAlpha - newAlpha) >0.0001f ||  !processed ) {
				mAlpha = newAlpha;				
				
				foreach (XmlSprite xmlSprite in xmlSprites) {
					xmlSprite.alpha = newAlpha;
				}
				
				foreach (XmlLabel xmlLabel in xmlLabels) {
					xmlLabel.alpha = newAlpha;
				}
			}
		}
		
	}

	#endregion

	void SetData()
	{	
		// Reassigning the stored alpha pushes it to the children, since the setter skips an
		// unchanged value only once processed is true.
		alpha = mAlpha;				
	}	
}
