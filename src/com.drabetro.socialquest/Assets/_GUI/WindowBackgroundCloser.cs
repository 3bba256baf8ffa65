/*
 * A full-screen backdrop behind a window. It sizes its sprite and collider to cover three screens,
 * and when closeOnClick is set, a click on it destroys the parent window.
 */
using UnityEngine;

class WindowBackgroundCloser : MonoBehaviour {

	public bool closeOnClick;

	BoxCollider boxCollider;

	void Start() {
		// Creates the collider at runtime; SetSize then fits it to the sprite.
		boxCollider = gameObject.AddComponent<BoxCollider>();

		SetSize();

		if (closeOnClick) {
			UIEventListener.Get(gameObject).onClick = Close;
		}
	}

	void OnEnable() {
		SetSize();
	}

	void SetSize() {
		transform.localScale = UnityEngine.Vector3.one;
		// Centers the backdrop and pushes it one unit further back in z. This happens on every
		// call, including each re-enable.
		transform.localPosition = new Vector3(0, 0, transform.localPosition.z + 1);
		transform.GetComponent<UISprite>().autoResizeBoxCollider = true;
		// Three times the screen size divided by GuiBase.resizeKoef. For example, a width of 1024
		// with a factor of 2 gives 1536.
		transform.GetComponent<UISprite>().width = (int)(Screen.width * 3 / GuiBase.resizeKoef);
		transform.GetComponent<UISprite>().height = (int)(Screen.height * 3 / GuiBase.resizeKoef);
		NGUITools.UpdateWidgetCollider(boxCollider);
	}

	/// <summary>
	/// Adapter matching the click delegate's signature.
	/// </summary>
	void Close(GameObject go) {
		Close();
	}

	public void Close() {
		// Destroys the parent object, which removes the whole window this backdrop sits in.
		NGUITools.DestroyImmediate(transform.parent.gameObject);
	}

}
