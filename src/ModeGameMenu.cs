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

	private LinkedList<GameObject> mDeactivatedObjects = new LinkedList<GameObject>();

	private DressCustomizer[] mCustomizerNodes;

	private bool mShowSkier;

	public override void StartModePlay()
	{
		State.GetState<LoadingState>().IsLoadingReady = true;
		base.StartModePlay();
	}

	public override void OnDisable2()
	{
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
		GameObject gameObject = GameObject.Find("SkierScene");
		if (!gameObject)
		{
			LoadLevel("Skier", true);
		}
	}

	protected override void OnLateEnable()
	{
		base.OnLateEnable();
		ShowMenuScene();
		GameObject gameObject = GameObject.Find("SkierScene");
		UnityEngine.Object.DontDestroyOnLoad(gameObject);
		CreateSkierModel();
		GameObject gameObject2 = GameObject.Find("Menu");
		mCustomizerNodes = gameObject2.GetComponentsInChildren<DressCustomizer>();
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
		if (AppLog.GetPlatform() != MagicPlatform.MOBILE)
		{
			base.SetHelpEnabled(value);
		}
	}

	public void SetContentEnabled(bool value)
	{
		mShowSkier = value;
		GameObject gameObject = GameObject.Find("SkierPlane");
		if (gameObject != null)
		{
			gameObject.GetComponent<MeshRenderer>().enabled = value;
		}
		if (!value)
		{
			GameObject gameObject2;
			while (true)
			{
				gameObject2 = GameObject.Find("Skier");
				if (!(gameObject2 != null))
				{
					break;
				}
				Transform[] componentsInChildren = gameObject2.GetComponentsInChildren<Transform>();
				foreach (Transform transform in componentsInChildren)
				{
					mDeactivatedObjects.AddLast(transform.gameObject);
					transform.gameObject.active = false;
				}
			}
			return;
		}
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
			Animation[] componentsInChildren2 = SkierModelInstance.GetComponentsInChildren<Animation>();
			Animation animation = componentsInChildren2.Where(IsSkierAnimation).FirstOrDefault();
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
			string value2;
			if (!xmlProfile.Settings.TryGetValue("DressColor", out value2) || value2 != value.ToString())
			{
				xmlProfile.Settings["DressColor"] = value.ToString();
				xmlProfile.Settings.OnlineSaved = false;
			}
			UnityEngine.Color value3 = AppLog.HsvToColor(value, 1f, 1f);
			UnityEngine.Color value4 = AppLog.HsvToColor(value, 1f, 0.25f);
			DressCustomizer[] array = mCustomizerNodes;
			foreach (DressCustomizer dressCustomizer in array)
			{
				dressCustomizer.Color0 = value3;
				dressCustomizer.Color1 = value4;
			}
		}
		if (((ControlNode)State.GetState<DressColorState>()).IsActive())
		{
			State.GetState<DressColorState>().SetDressColor(value);
		}
	}

	public void LoadDressColor()
	{
		XmlDictionary settings = State.GetState<ProfileController>().Config().Settings;
		float value = 0f;
		string value2;
		if (settings.TryGetValue("DressColor", out value2))
		{
			try
			{
				value = Convert.ToSingle(value2);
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
			System.Random random = new System.Random();
			value = (float)(random.NextDouble() * 360.0);
		}
		ApplyDressColor(value);
	}

	private void CreateSkierModel()
	{
		string text = "SkierModel";
		string name = "MenuSkier";
		GameObject gameObject = GameObject.Find(text);
		if (gameObject == null)
		{
			AppLog.LogError("Could not find skier model", null);
			return;
		}
		SkierModelInstance = UnityEngine.Object.Instantiate(gameObject) as GameObject;
		if (SkierModelInstance == null)
		{
			AppLog.LogError("Could not instantiate skier '" + text + "'", null);
			return;
		}
		GameObject gameObject2 = GameObject.Find("SkierPosition");
		SkierModelInstance.name = name + "Model";
		SkierModelInstance.transform.parent = gameObject2.transform;
		SkierModelInstance.transform.localPosition = Vector3.zero;
		SkierModelInstance.transform.localRotation = Quaternion.identity;
		GameObject gameObject3 = SkierModelInstance.transform.FindChild("Skier").gameObject;
		gameObject3.animation["finish_win"].enabled = true;
		gameObject3.animation["finish_win"].weight = 1f;
		gameObject3.animation.Play("finish_win");
		MaterialSwitcher[] componentsInChildren = SkierModelInstance.GetComponentsInChildren<MaterialSwitcher>();
		if (componentsInChildren == null)
		{
			return;
		}
		MaterialSwitcher[] array = componentsInChildren;
		foreach (MaterialSwitcher materialSwitcher in array)
		{
			XmlGameEdition xmlGameEdition = (XmlGameEdition)State.GetState<EditionSettings>().Edition;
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

	private static bool IsSkierAnimation(Animation animation)
	{
		return animation.gameObject.name == "Skier";
	}
}
