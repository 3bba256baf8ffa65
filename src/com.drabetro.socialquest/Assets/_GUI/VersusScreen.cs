/*
 * Drives the versus intro between the player's monster and the opponent's. PrepareAnimation fills
 * in the unit textures, names and player cards, hides the orb, progress bar and play button, and
 * rewinds the unit slides. After a Utils.SetTimeout delay of 1000 it calls StartAnimation, which
 * plays the music, grows the orb, fades the background in and slides both units onto the screen.
 * After a further delay of 2000, StartLoading fades in the orb and the progress bar. When the bar
 * finishes sliding into place, it runs the callback stored by SetPlay, so SetPlay has to be called
 * before that point.
 */
using System;
using System.ComponentModel.Design;
using UnityEngine;

public class VersusScreen : MonoBehaviour {

	public GameObject LoadingOrb;
	public GameObject LoadingOrbRound;
	public GameObject PlayButton;
	public UISlider LoadingProgress;
	public UITexture Background;
	public UITexture LeftUnit;
	public UITexture RightUnit;
	public TweenPosition LeftUnitTween;
	public TweenPosition RightUnitTween;
	public UILabel LeftPersName;
	public UILabel RightPersName;
	public FriendSmallButton LeftPlayer;
	public FriendSmallButton RightPlayer;
	public VersusImages alternativeTextures;
	/// <summary>
	/// Callback stored by SetPlay. The play button and the end of the progress bar's slide both
	/// invoke it.
	/// </summary>
	System.Action startLoadingAction;

	void Awake() {
		// Adds 50000 to the depth of every child panel so this screen draws over panels with lower
		// depth.
		foreach (UIPanel panel in GetComponentsInChildren<UIPanel>()) {
			panel.depth += 50000;
		}
	}

	void SetMonsterKinds() {
		MonsterKind mine = Session.GetMyMonster();
		MonsterKind enemy = Session.GetEnemyMonster();

		// The kinds are passed by ref, so SetTextures can replace them. The labels and player
		// cards below use the values as they stand after this call.
		alternativeTextures.SetTextures(LeftUnit, RightUnit, ref mine, ref enemy);
		SetTextureSize(LeftUnit);
		SetTextureSize(RightUnit);

		Utils.Localize(LeftPersName, mine.ToString());
		Utils.Localize(RightPersName, enemy.ToString());

		LeftPlayer.SetFriendInfo(Session.IntegrationService.GetMyInfo(), mine);
		RightPlayer.SetFriendInfo(Session.IntegrationService.GetOpponentInfo(), enemy);
	}

	/// <summary>
	/// Scales the texture so its height becomes 768 while keeping its aspect ratio. For example,
	/// 512x1024 gives a factor of 0.75, which becomes 384x768. The int casts truncate any fraction.
	/// </summary>
	void SetTextureSize(UITexture texture) {
		float koef = 1f * 768 / texture.height;
		texture.width = (int)(texture.width * koef);
		texture.height = (int)(texture.height * koef);
	}

	public void StartAnimation() {
        Music.Play(MusicTrackKind.Versus, true);
		
		// fire orb
		NGUITools.SetActive(LoadingOrb, true);
		
		// Scales the orb from 0.7 to full size over 5, easing out.
		var fire_tween = TweenScale.Begin(LoadingOrb.gameObject, 5f, Vector3.one);
		fire_tween.method = UITweener.Method.EaseOut;
		fire_tween.from = Vector3.one * 0.7f;

		// backs
		var bg_tween = TweenColor.Begin(Background.gameObject, 1f, Color.white);
		// Fades the background from black to white over 1.
		bg_tween.from = new Color(0, 0, 0);

		// units
		LeftUnitTween.from = new Vector3(-LeftUnit.width, 0, 0);
		// Each unit starts one texture width off its side, left or right, and slides back to its
		// tween's target.
		RightUnitTween.from = new Vector3(RightUnit.width, 0, 0);

		LeftUnitTween.Reset();RightUnitTween.Reset();
		LeftUnitTween.PlayForward();
		RightUnitTween.PlayForward();
		// Removes any callbacks attached to the right unit's finish event.
		RightUnitTween.onFinished.Clear();

		Utils.SetTimeout(StartLoading, 2000);
	}


	public void StartLoading() {
		// loading and orb
		LoadingProgress.value = 0;

		TweenAlpha orb_alpha = TweenAlpha.Begin(LoadingOrbRound, 1f, 1f);
		orb_alpha.from = 0;

		NGUITools.SetActive(LoadingOrbRound, true);

		// loading
		NGUITools.SetActive(LoadingProgress.gameObject, true);

		var load_alpha = TweenAlpha.Begin(LoadingProgress.gameObject, 0.5f, 1f);
		load_alpha.from = 0;

		var load_pos = TweenPosition.Begin(LoadingProgress.gameObject, 0.5f, LoadingProgress.transform.localPosition);
		// Slides the bar up by 20 into its current local position while it fades in over 0.5.
		load_pos.from = new Vector3(load_pos.to.x, load_pos.to.y - 20, load_pos.to.z);

		// The final true argument makes the handler one-shot. It starts loading once the slide
		// completes.
		EventDelegate.Set(load_pos.onFinished, delegate() {
			startLoadingAction();
		}, true);
	}


	public void SetPlay(System.Action loadingstartAction) {
		startLoadingAction = loadingstartAction;
	}

	public void PrepareAnimation() {
		SetMonsterKinds();
		// play button
		UIEventListener.Get(PlayButton).onClick = delegate(GameObject obj) { 
			startLoadingAction();
		};
		
		// loading orb
		NGUITools.SetActive(LoadingOrb, false);
		NGUITools.SetActive(LoadingOrbRound, false);
		NGUITools.SetActive(LoadingProgress.gameObject, false);
		NGUITools.SetActive(PlayButton, false);
		// Starts black so StartAnimation can fade the background up to white.
		Background.color = Color.black;
		
		// units
		LeftUnitTween.from = new Vector3(-LeftUnit.width, 0, 0);
		RightUnitTween.from = new Vector3(RightUnit.width, 0, 0);
		
		LeftUnitTween.Reset();
		RightUnitTween.Reset();

		Utils.SetTimeout(StartAnimation, 1000);
	}
}
