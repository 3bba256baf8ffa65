using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;
using Object = UnityEngine.Object;

// The game's static helpers: start arguments, localization shortcuts, sprite names, time and size
// formatting, sound and fullscreen toggles, NGUI button looks, screen/world conversions and geometry.
// (The players' profiles are in UtilsPlayers.cs.)
public static partial class Utils
{
	public enum NguiButtonState
	{
		Normal,
		Hover,
		Press,
		Disabled
	}

	private const string SoundMutedKey = "SoundMuted";
	private const float CameraFlyDistance = 1f;

	private static float normalTimeScale = 1f;
	private static AudioSource soundSource;
	private static Runner runner;

	// Hosts the coroutines of SetTimeout; kept across scenes.
	private class Runner : MonoBehaviour
	{
	}

	#region Arguments

	// `name` from the page URL's arguments (web player) or the command line (`name=value`), else null.
	public static string GetArgument(string name)
	{
		string value;
		if (GetWebArguments().TryGetValue(name, out value))
			return value;

		string[] args = Environment.GetCommandLineArgs();
		for (int i = 1; i < args.Length; i++)
		{
			string arg = args[i].TrimStart('-');
			int eq = arg.IndexOf('=');
			if (eq > 0 && arg.Substring(0, eq) == name)
				return arg.Substring(eq + 1);
		}
		return null;
	}

	// The query arguments of the player's file (srcValue) and of the page (absoluteURL; these win).
	public static Dictionary<string, string> GetWebArguments()
	{
		var result = new Dictionary<string, string>();
		ParseQuery(Application.srcValue, result);
		ParseQuery(Application.absoluteURL, result);
		return result;
	}

	private static void ParseQuery(string url, Dictionary<string, string> result)
	{
		if (string.IsNullOrEmpty(url))
			return;
		int start = url.IndexOf('?');
		if (start < 0)
			return;
		string query = url.Substring(start + 1);
		int hash = query.IndexOf('#');
		if (hash >= 0)
			query = query.Substring(0, hash);

		foreach (string pair in query.Split('&'))
		{
			if (pair.Length == 0)
				continue;
			int eq = pair.IndexOf('=');
			string key = Unescape(eq < 0 ? pair : pair.Substring(0, eq));
			string value = eq < 0 ? string.Empty : Unescape(pair.Substring(eq + 1));
			if (key.Length > 0)
				result[key] = value;
		}
	}

	private static string Unescape(string text)
	{
		return Uri.UnescapeDataString(text.Replace('+', ' '));
	}

	#endregion

	#region Localization

	public static void Localize(UILabel label, string key)
	{
		if (label == null)
			return;
		UILocalize localize = label.GetComponent<UILocalize>();
		if (localize != null)
			localize.key = key;
		label.text = Localization.Localize(key);
	}

	// The label on the object, else the first one below it.
	public static void Localize(Transform target, string key)
	{
		if (target == null)
			return;
		UILabel label = target.GetComponent<UILabel>();
		if (label == null)
			label = target.GetComponentInChildren<UILabel>();
		Localize(label, key);
	}

	public static string LocalizeFormat(string key, params object[] args)
	{
		string text = Localization.Localize(key);
		if (args == null || args.Length == 0)
			return text;
		try
		{
			return string.Format(text, args);
		}
		catch (FormatException)
		{
			Debug.LogWarning("Bad localization format for " + key + ": " + text);
			return text;
		}
	}

	public static StringBuilder AppendLocalizeFormatLine(StringBuilder sb, string key, params object[] args)
	{
		return sb.AppendLine(LocalizeFormat(key, args));
	}

	// The value with its unit; the unit's localized text may hold plural forms split by '|'
	// (one|other, or one|few|many as in Russian). format: {0} the value, {1} the unit.
	public static string GetUnits(int value, string units, string format = "{0} {1}")
	{
		string[] forms = Localization.Localize(units).Split('|');
		return string.Format(format, value, forms[PluralForm(value, forms.Length)]);
	}

	private static int PluralForm(int n, int forms)
	{
		if (forms <= 1)
			return 0;
		n = Math.Abs(n);
		if (forms == 2)
			return n == 1 ? 0 : 1;
		int mod10 = n % 10, mod100 = n % 100;
		if (mod10 == 1 && mod100 != 11)
			return 0;
		if (mod10 >= 2 && mod10 <= 4 && (mod100 < 10 || mod100 >= 20))
			return 1;
		return 2;
	}

	#endregion

	#region Sprite names

	public static string GetSpriteName(MonsterKind kind, string size = "icon90")
	{
		return kind.ToString().ToLower() + "-monster-" + size;
	}

	public static string GetSpriteName(BuildingKind kind, string size = "icon90")
	{
		return kind.ToString().ToLower() + "-building-" + size;
	}

	// level: the spell's stage (a combo's shot number); 0 for its plain icon.
	public static string GetSpriteName(SpellKind kind, string size = "icon90", int level = 0)
	{
		string name = kind.ToString().ToLower();
		if (level > 0)
			name += level;
		return name + "-spell-" + size;
	}

	public static string GetSpriteName(ResourceType kind, string size = "")
	{
		return kind.ToString().ToLower() + "-icon" + size;
	}

	public static string GetSpriteNameGeneric<T>(T kind, string size)
	{
		object value = kind;
		if (value is MonsterKind)
			return GetSpriteName((MonsterKind)value, size);
		if (value is BuildingKind)
			return GetSpriteName((BuildingKind)value, size);
		if (value is SpellKind)
			return GetSpriteName((SpellKind)value, size);
		if (value is ResourceType)
			return GetSpriteName((ResourceType)value, size);
		return kind.ToString().ToLower() + "-" + size;
	}

	// The sprite on the object, else the first one below it.
	public static void SetSpriteName(Transform target, string spriteName)
	{
		if (target == null)
			return;
		UISprite sprite = target.GetComponent<UISprite>();
		if (sprite == null)
			sprite = target.GetComponentInChildren<UISprite>();
		if (sprite != null)
			sprite.spriteName = spriteName;
	}

	public static void SetSpriteName(GameObject target, string spriteName)
	{
		if (target != null)
			SetSpriteName(target.transform, spriteName);
	}

	#endregion

	#region Formatting

	public static string NormSigned(float value)
	{
		return value.ToString("+0.##;-0.##;0", CultureInfo.InvariantCulture);
	}

	// "m:ss", or "h:mm:ss" from an hour on.
	public static string ToFullStringTime(float seconds)
	{
		int total = Mathf.Max(0, Mathf.FloorToInt(seconds));
		int hours = total / 3600, minutes = total / 60 % 60, secs = total % 60;
		if (hours > 0)
			return string.Format("{0}:{1:00}:{2:00}", hours, minutes, secs);
		return string.Format("{0:00}:{1:00}", minutes, secs);
	}

	public static string ToMb(long bytes)
	{
		return (bytes / (1024.0 * 1024.0)).ToString("0.0", CultureInfo.InvariantCulture);
	}

	public static string Multiply(string text, int count)
	{
		var sb = new StringBuilder();
		for (int i = 0; i < count; i++)
			sb.Append(text);
		return sb.ToString();
	}

	// Progress in coarse steps (1/20), so slow devices redraw bars less often.
	public static float RoundForUI(float value)
	{
		return Mathf.Round(value * 20f) / 20f;
	}

	#endregion

	#region Sound, screen, time

	public static bool IsSoundMuted()
	{
		return PlayerPrefs.GetInt(SoundMutedKey, 0) != 0;
	}

	public static float GetSoundsVolume()
	{
		return IsSoundMuted() ? 0f : 1f;
	}

	public static void ToggleSound()
	{
		PlayerPrefs.SetInt(SoundMutedKey, IsSoundMuted() ? 0 : 1);
		PlayerPrefs.Save();
		AudioListener.volume = GetSoundsVolume();
		NGUITools.soundVolume = GetSoundsVolume();
	}

	// Plays the clip once through an audio source on the listener's object (or the main camera's).
	public static void PlaySound(AudioClip clip)
	{
		if (clip == null || IsSoundMuted())
			return;
		if (soundSource == null)
		{
			AudioListener listener = (AudioListener)Object.FindObjectOfType(typeof(AudioListener));
			GameObject host;
			if (listener != null)
				host = listener.gameObject;
			else if (Camera.main != null)
				host = Camera.main.gameObject;
			else
				return;
			soundSource = host.GetComponent<AudioSource>();
			if (soundSource == null)
				soundSource = host.AddComponent<AudioSource>();
		}
		soundSource.volume = GetSoundsVolume();
		soundSource.PlayOneShot(clip);
	}

	public static bool IsFullscreen()
	{
		return Screen.fullScreen;
	}

	public static void SetFullscreen(bool fullscreen)
	{
		Screen.fullScreen = fullscreen;
	}

	public static void ToggleFullscreen()
	{
		SetFullscreen(!Screen.fullScreen);
	}

	// remember: the scale also becomes the one ResetTimeScale goes back to.
	public static void SetTimeScale(float scale, bool remember)
	{
		Time.timeScale = scale;
		if (remember)
			normalTimeScale = scale;
	}

	public static void ResetTimeScale()
	{
		Time.timeScale = normalTimeScale;
	}

	// Calls `action` after `milliseconds` of real time, unless its object is destroyed by then.
	public static void SetTimeout(Action action, int milliseconds)
	{
		if (action == null)
			return;
		if (runner == null)
		{
			var go = new GameObject("_UtilsTimeouts");
			Object.DontDestroyOnLoad(go);
			runner = go.AddComponent<Runner>();
		}
		runner.StartCoroutine(Timeout(action, milliseconds / 1000f));
	}

	private static IEnumerator Timeout(Action action, float seconds)
	{
		float end = Time.realtimeSinceStartup + seconds;
		while (Time.realtimeSinceStartup < end)
			yield return null;
		Object owner = action.Target as Object;
		if (!ReferenceEquals(owner, null) && owner == null)
			yield break;
		action();
	}

	public static bool AllowResourceLoad()
	{
		return Application.isPlaying || Application.isEditor;
	}

	public static void SoftMemoryClean()
	{
		Resources.UnloadUnusedAssets();
		GC.Collect();
	}

	public static string GetDeviceType(bool detailed)
	{
		string platform = Application.platform.ToString();
		bool mobile = platform.Contains("Android") || platform.Contains("IPhone") || platform.Contains("WP8");
		string type = Application.isWebPlayer ? "Web" : mobile ? "Mobile" : "Desktop";
		if (!detailed)
			return type;
		return string.Format("{0} {1} {2}", type, Application.platform, SystemInfo.operatingSystem);
	}

	#endregion

	#region Input

	// The key went down this frame with exactly these modifiers held.
	public static bool GetKeyDown(KeyCode key, bool ctrl = false, bool shift = false, bool alt = false)
	{
		if (!Input.GetKeyDown(key))
			return false;
		bool ctrlHeld = Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl)
			|| Input.GetKey(KeyCode.LeftCommand) || Input.GetKey(KeyCode.RightCommand);
		bool shiftHeld = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
		bool altHeld = Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt);
		return ctrlHeld == ctrl && shiftHeld == shift && altHeld == alt;
	}

	// Escape, which is also Android's back button.
	public static bool Back()
	{
		return Input.GetKeyDown(KeyCode.Escape);
	}

	#endregion

	#region NGUI

	public static void SetEnabled(Transform target, bool enabled)
	{
		if (target == null)
			return;
		UIButton button = target.GetComponent<UIButton>();
		UIImageButton imageButton = target.GetComponent<UIImageButton>();
		if (button != null)
			button.isEnabled = enabled;
		if (imageButton != null)
			imageButton.isEnabled = enabled;
		if (button == null && imageButton == null)
		{
			Collider collider = target.GetComponent<Collider>();
			if (collider != null)
				collider.enabled = enabled;
		}
	}

	// Shows a button in the look of a state (its image button's sprite, its button's tint) without changing what it does.
	public static void SetState(Transform target, NguiButtonState state)
	{
		if (target == null)
			return;
		UIImageButton imageButton = target.GetComponent<UIImageButton>();
		if (imageButton != null && imageButton.target != null)
		{
			string sprite = state == NguiButtonState.Hover ? imageButton.hoverSprite
				: state == NguiButtonState.Press ? imageButton.pressedSprite
				: state == NguiButtonState.Disabled ? imageButton.disabledSprite
				: imageButton.normalSprite;
			if (!string.IsNullOrEmpty(sprite))
				imageButton.target.spriteName = sprite;
		}
		UIButton button = target.GetComponent<UIButton>();
		if (button != null)
		{
			GameObject tinted = button.tweenTarget != null ? button.tweenTarget : target.gameObject;
			UIWidget widget = tinted.GetComponent<UIWidget>();
			if (widget != null)
				widget.color = state == NguiButtonState.Hover ? button.hover
					: state == NguiButtonState.Press ? button.pressed
					: state == NguiButtonState.Disabled ? button.disabledColor
					: button.defaultColor;
		}
	}

	// Fits the button's background around its label.
	public static void SetButtonSize(UISprite background, UILabel label, int paddingX, int paddingY)
	{
		if (background == null || label == null)
			return;
		background.width = label.width + paddingX;
		background.height = label.height + paddingY;
	}

	public static void SetPosition(Component target, Vector2 position)
	{
		if (target != null)
			SetLocalXY(target.transform, position.x, position.y);
	}

	public static void SetPosition(Component target, float x, float y)
	{
		if (target != null)
			SetLocalXY(target.transform, x, y);
	}

	public static void SetPosition(GameObject target, Vector2 position)
	{
		if (target != null)
			SetLocalXY(target.transform, position.x, position.y);
	}

	private static void SetLocalXY(Transform t, float x, float y)
	{
		t.localPosition = new Vector3(x, y, t.localPosition.z);
	}

	// A copy of `source` (or the given ghost) that swells and fades out over `time` seconds.
	public static void AnimateGhost(GameObject source, GameObject ghost, float time)
	{
		if (source == null)
			return;
		bool temporary = ghost == null;
		if (temporary)
		{
			Transform parent = source.transform.parent;
			ghost = NGUITools.AddChild(parent != null ? parent.gameObject : null, source);
			foreach (Collider collider in ghost.GetComponentsInChildren<Collider>())
				collider.enabled = false;
		}
		Vector3 scale = source.transform.localScale;
		ghost.transform.localPosition = source.transform.localPosition;
		ghost.transform.localRotation = source.transform.localRotation;
		ghost.transform.localScale = scale;
		NGUITools.SetActive(ghost, true);

		TweenScale swell = TweenScale.Begin(ghost, time, scale * 2f);
		swell.from = scale;
		TweenAlpha fade = TweenAlpha.Begin(ghost, time, 0f);
		fade.from = 1f;

		if (temporary)
			Object.Destroy(ghost, time);
	}

	#endregion

	#region Camera and geometry

	// The world point seen at `screenPoint` (pixels, y up) on the plane world z = `z`.
	public static Vector3 ScreenToGame(Vector2 screenPoint, float z)
	{
		Camera camera = Camera.main;
		if (camera == null)
			return new Vector3(screenPoint.x, screenPoint.y, z);
		Ray ray = camera.ScreenPointToRay(screenPoint);
		if (Mathf.Abs(ray.direction.z) < 0.0001f)
			return camera.ScreenToWorldPoint(new Vector3(screenPoint.x, screenPoint.y, Mathf.Abs(z - camera.transform.position.z)));
		return ray.GetPoint((z - ray.origin.z) / ray.direction.z);
	}

	// The world point seen at `screenPoint`, just in front of the main camera.
	public static Vector3 ScreenToWorldAtCamera(Vector2 screenPoint)
	{
		Camera camera = Camera.main;
		if (camera == null)
			return screenPoint;
		return camera.ScreenToWorldPoint(new Vector3(screenPoint.x, screenPoint.y, camera.nearClipPlane + CameraFlyDistance));
	}

	public static float DistanceToLine(Ray ray, Vector3 point)
	{
		if (ray.direction.sqrMagnitude < 0.000001f)
			return Vector3.Distance(ray.origin, point);
		return Vector3.Cross(ray.direction.normalized, point - ray.origin).magnitude;
	}

	public static bool IsBetween(float value, float bound1, float bound2)
	{
		return Mathf.Min(bound1, bound2) <= value && value <= Mathf.Max(bound1, bound2);
	}

	// For the lines origin1 + s * direction1 and origin2 + t * direction2: the t where the second
	// comes closest to the first.
	public static float ClosestTimeOfApproach(Vector3 origin1, Vector3 direction1, Vector3 origin2, Vector3 direction2)
	{
		Vector3 w = origin1 - origin2;
		float a = Vector3.Dot(direction1, direction1);
		float b = Vector3.Dot(direction1, direction2);
		float c = Vector3.Dot(direction2, direction2);
		float d = Vector3.Dot(direction1, w);
		float e = Vector3.Dot(direction2, w);
		if (c < 0.000001f)
			return 0f;
		float denominator = a * c - b * b;
		if (Mathf.Abs(denominator) < 0.000001f)
			return e / c;
		return (a * e - b * d) / denominator;
	}

	// Where the segment origin + t * direction (0 <= t <= 1) crosses the circle (sphere) around
	// center: the two t values, NaN for a crossing off the segment or none.
	public static void CrossLineSegmentAndCircle(Vector3 origin, Vector3 direction, Vector3 center, float radius, out float t1, out float t2)
	{
		t1 = float.NaN;
		t2 = float.NaN;
		Vector3 f = origin - center;
		float a = Vector3.Dot(direction, direction);
		if (a < 0.000001f)
			return;
		float b = 2f * Vector3.Dot(f, direction);
		float c = Vector3.Dot(f, f) - radius * radius;
		float discriminant = b * b - 4f * a * c;
		if (discriminant < 0f)
			return;
		float root = Mathf.Sqrt(discriminant);
		float first = (-b - root) / (2f * a);
		float second = (-b + root) / (2f * a);
		if (first >= 0f && first <= 1f)
			t1 = first;
		if (second >= 0f && second <= 1f)
			t2 = second;
	}

	// Seconds a body falls from `height` (Physics.gravity).
	public static float GetDropTime(float height)
	{
		float g = -Physics.gravity.y;
		if (height <= 0f || g <= 0f)
			return 0f;
		return Mathf.Sqrt(2f * height / g);
	}

	// The angle (radians above the horizon) to throw at speed `power` from `from` to hit `to`:
	// the high arc when `shelter`, else the low one; NaN when out of reach.
	public static float AimAt(Vector3 from, Vector3 to, float gravityY, float power, bool shelter)
	{
		float g = -gravityY;
		Vector3 delta = to - from;
		float x = new Vector2(delta.x, delta.z).magnitude;
		float y = delta.y;
		float v2 = power * power;
		if (x < 0.0001f)
		{
			if (y <= 0f)
				return -Mathf.PI / 2f;
			return g <= 0f || v2 >= 2f * g * y ? Mathf.PI / 2f : float.NaN;
		}
		if (g <= 0f)
			return (float)Math.Atan2(y, x);
		float discriminant = v2 * v2 - g * (g * x * x + 2f * y * v2);
		if (discriminant < 0f)
			return float.NaN;
		float root = Mathf.Sqrt(discriminant);
		return (float)Math.Atan((v2 + (shelter ? root : -root)) / (g * x));
	}

	#endregion

	#region Game

	public static T GetRandomEnum<T>() where T : struct
	{
		Array values = Enum.GetValues(typeof(T));
		return (T)values.GetValue(UnityEngine.Random.Range(0, values.Length));
	}

	#endregion
}
