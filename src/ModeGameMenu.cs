/*
 * Drives the menu mode's 3D scene. On enable it loads the menu level and, only if no skier scene
 * exists yet, the skier level. In the late enable step it clones a skier model under a marker,
 * collects the dress customizers and tints them from the profile's stored dress color.
 * SetContentEnabled shows or hides the skier by deactivating every active object named "Skier" and
 * remembering them for later reactivation. ApplyDressColor and LoadDressColor share the profile's
 * "DressColor" setting with DressColorState, which calls them while it is open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Magic;
using Magic.Gui.Unity;
using Magic.Gui.Unity.Controls;
using Magic.Game;
using Magic.Game.Common;
using Magic.Game.Common.Profile;
using UnityEngine;
using b;
using Client.Screens;
using GameServer;
using SkiRacing;

public class ModeGameMenu : ModeMenu
{
	public string MessageOfTheDay = string.Empty;

	public GameObject SkierModelInstance;

	/// <summary>
	/// Objects hidden by SetContentEnabled(false), in the order they were switched off; showing
	/// them again walks this list from the end, so they come back in reverse order.
	/// </summary>
	private LinkedList<GameObject> mDeactivatedObjects = new LinkedList<GameObject>();

	private DressCustomizer[] mCustomizerNodes;

	/// <summary>
	/// Last requested skier visibility, reapplied in OnLateEnable so a re-enabled menu matches what
	/// the open screen asked for.
	/// </summary>
	private bool mShowSkier;

	public override void StartModePlay()
	{
		// Marks the loading screen ready before the base class switches to play mode.
		State.GetState<LoadingState>().IsLoadingReady = true;
		base.StartModePlay();
	}

	public override void OnDisable2()
	{
		// The hidden objects are forgotten here, not reactivated; the menu level that owns them is
		// destroyed below.
		mDeactivatedObjects.Clear();
		SkierModelInstance = null;
		mCustomizerNodes = null;
		UnityEngine.Object.Destroy(GameObject.Find("Menu"));
		base.OnDisable2();
	}

	public override void OnEnable2()
	{
		base.OnEnable2();
		LoadLevel("Menu", false);
		GameObject skierScene = GameObject.Find("SkierScene");
		// The skier scene is kept alive across loads in OnLateEnable, so the skier level is only
		// loaded when no "SkierScene" object exists yet.
		if (!skierScene)
		{
			LoadLevel("Skier", true);
		}
	}

	protected override void OnLateEnable()
	{
		base.OnLateEnable();
		ShowMenuScene();
		GameObject skierScene = GameObject.Find("SkierScene");
		UnityEngine.Object.DontDestroyOnLoad(skierScene);
		CreateSkierModel();
		GameObject menu = GameObject.Find("Menu");
		// Customizers are collected after the model is cloned and before LoadDressColor, since
		// ApplyDressColor tints nothing while mCustomizerNodes is null.
		mCustomizerNodes = menu.GetComponentsInChildren<DressCustomizer>();
		LoadDressColor();
		SetContentEnabled(mShowSkier);
	}

	protected override void OpenSubMenu(string message)
	{
		base.OpenSubMenu(message);
		ShowMenuScene();
	}

	public override void SetHelpEnabled(bool value)
	{
		// On mobile the help toggle is ignored.
		if (AppLog.GetPlatform() != MagicPlatform.MOBILE)
		{
			base.SetHelpEnabled(value);
		}
	}

	public void SetContentEnabled(bool value)
	{
		mShowSkier = value;
		GameObject skierPlane = GameObject.Find("SkierPlane");
		if (skierPlane != null)
		{
			skierPlane.GetComponent<MeshRenderer>().enabled = value;
		}
		if (!value)
		{
			GameObject skier;
			// GameObject.Find only returns active objects, so each found "Skier" drops out of
			// later searches once deactivated, and the loop ends when none is active.
			while (true)
			{
				skier = GameObject.Find("Skier");
				if (!(skier != null))
				{
					break;
				}
				Transform[] transforms = skier.GetComponentsInChildren<Transform>();
				foreach (Transform transform in transforms)
				{
					mDeactivatedObjects.AddLast(transform.gameObject);
					transform.gameObject.active = false;
				}
			}
			return;
		}
		// Reactivates from the last recorded object backwards, skipping entries Unity has since
		// destroyed.
		while (mDeactivatedObjects.Count > 0)
		{
			if (mDeactivatedObjects.Last.Value != null)
			{
				mDeactivatedObjects.Last.Value.active = true;
			}
			mDeactivatedObjects.RemoveLast();
		}
		if (SkierModelInstance != null)
		{
			Animation[] animations = SkierModelInstance.GetComponentsInChildren<Animation>();
			Animation animation = animations.Where(IsSkierAnimation).FirstOrDefault();
			if (animation != null)
			{
				animation.Play("finish_win");
			}
		}
	}

	public void ApplyDressColor(float value)
	{
		if (mCustomizerNodes != null)
		{
			XmlProfile xmlProfile = State.GetState<ProfileController>().Config();
			string stored;
			// The setting is only rewritten, and OnlineSaved cleared so DressColorState uploads
			// it, when the stored string differs from the new value.
			if (!xmlProfile.Settings.TryGetValue("DressColor", out stored) || stored != value.ToString())
			{
				xmlProfile.Settings["DressColor"] = value.ToString();
				xmlProfile.Settings.OnlineSaved = false;
			}
			// Both colors share the first argument; the shade differs only in the third argument,
			// 0.25 instead of 1.
			UnityEngine.Color dressColor = AppLog.HsvToColor(value, 1f, 1f);
			UnityEngine.Color shadeColor = AppLog.HsvToColor(value, 1f, 0.25f);
			foreach (DressCustomizer dressCustomizer in mCustomizerNodes)
			{
				dressCustomizer.Color0 = dressColor;
				dressCustomizer.Color1 = shadeColor;
			}
		}
		// Keeps an open color screen's slider in step with a value set from elsewhere.
		if (State.GetState<DressColorState>().IsOpen())
		{
			State.GetState<DressColorState>().SetDressColor(value);
		}
	}

	public void LoadDressColor()
	{
		XmlDictionary settings = State.GetState<ProfileController>().Config().Settings;
		float value = 0f;
		string stored;
		if (settings.TryGetValue("DressColor", out stored))
		{
			// An unparsable or overflowing stored value leaves the color at 0.
			try
			{
				value = Convert.ToSingle(stored);
			}
			catch (FormatException)
			{
			}
			catch (OverflowException)
			{
			}
		}
		else
		{
			// Without a stored value, a random color from 0 up to 360 is picked; ApplyDressColor
			// then writes it to the profile.
			System.Random random = new System.Random();
			value = (float)(random.NextDouble() * 360.0);
		}
		ApplyDressColor(value);
	}

	/// <summary>
	/// Clones the scene's "SkierModel" template as "MenuSkierModel" under the "SkierPosition"
	/// marker with zero local offset and rotation, and starts its "Skier" child on the "finish_win"
	/// animation. It logs and stops if the template is missing or cannot be cloned.
	/// </summary>
	private void CreateSkierModel()
	{
		string modelName = "SkierModel";
		string name = "MenuSkier";
		GameObject model = GameObject.Find(modelName);
		if (model == null)
		{
			AppLog.Error("Could not find skier model", null);
			return;
		}
		SkierModelInstance = UnityEngine.Object.Instantiate(model) as GameObject;
		if (SkierModelInstance == null)
		{
			AppLog.Error("Could not instantiate skier '" + modelName + "'", null);
			return;
		}
		GameObject position = GameObject.Find("SkierPosition");
		SkierModelInstance.name = name + "Model";
		SkierModelInstance.transform.parent = position.transform;
		SkierModelInstance.transform.localPosition = Vector3.zero;
		SkierModelInstance.transform.localRotation = Quaternion.identity;
		GameObject skier = SkierModelInstance.transform.FindChild("Skier").gameObject;
		skier.animation["finish_win"].enabled = true;
		skier.animation["finish_win"].weight = 1f;
		skier.animation.Play("finish_win");
		MaterialSwitcher[] switchers = SkierModelInstance.GetComponentsInChildren<MaterialSwitcher>();
		if (switchers == null)
		{
			return;
		}
		foreach (MaterialSwitcher materialSwitcher in switchers)
		{
			XmlGameEdition xmlGameEdition = (XmlGameEdition)State.GetState<EditionSettings>().Edition;
			// A switcher gets the customizer material only in editions with dress customization,
			// and only when it holds more than three materials.
			if (xmlGameEdition.DressCustomization && materialSwitcher.Materials.Length > 3)
			{
				materialSwitcher.SetMaterial(MaterialSwitcher.EMaterial.CUSTOMIZER, true);
			}
		}
	}

	private void ShowMenuScene()
	{
		AppLog.SetObjectActive("SkierScene", false);
		AppLog.SetObjectActive("Menu", true);
	}

	/// <summary>
	/// Selects the Animation component on the object named "Skier" among the model's children.
	/// </summary>
	private static bool IsSkierAnimation(Animation animation)
	{
		return animation.gameObject.name == "Skier";
	}
}
