using System;
using System.Collections.Generic;
using UnityEngine;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using C = global::GameServer;
using S = global::b;
using U = global::StartMenu;

namespace SkiRacing
{
	public class RaceFinishedState : State
	{
		public System.Collections.Generic.List<System.String> PendingMessages = new System.Collections.Generic.List<System.String>();
		public System.String PendingMessage;
		public System.Collections.Generic.List<System.Int32> CompetitionIds = new System.Collections.Generic.List<System.Int32>();
		public System.String BonusCode;
		public Magic.Gui.Unity.Controls.Button ButtonRanking;
		public Magic.Gui.Unity.Controls.Button ButtonReplay;
		public Magic.Gui.Unity.Controls.Button ButtonRestart;
		public Magic.Gui.Unity.Controls.Button ButtonStartMenu;
		public Magic.Gui.Unity.Controls.Canvas CanvasMenu;
		public Magic.Gui.Unity.Controls.Canvas CanvasRank;
		public Magic.Gui.Unity.Controls.Canvas CanvasRanking;
		public Magic.Gui.Unity.Controls.Canvas CanvasRankingRoot;
		public Magic.Gui.Unity.Controls.Canvas CanvasRankingSwitch;
		public global::SkiRacing.IRaceResult PreviousResult;
		public Magic.Gui.Unity.Controls.Image ImageRanking;
		public Magic.Gui.Unity.Controls.Label LabelRankTitle;
		public Magic.Gui.Unity.Controls.Label LabelRankTitleSub;
		public System.Collections.Generic.List<global::GameServer.GetRankingCommand.RankingEntry> NationalRankings;
		public System.Collections.Generic.List<global::GameServer.GetRankingCommand.RankingEntry> InternationalRankings;
		private System.Boolean isNewBest;
		private System.Boolean inputReleased;
		private System.Boolean showInternational;
		private System.Boolean isTournament;
		private System.Boolean isTraining;
		private System.Collections.Generic.List<Magic.Gui.Unity.Controls.Canvas> rankRows = new System.Collections.Generic.List<Magic.Gui.Unity.Controls.Canvas>();
		private System.Single resultDelay = 5f;

		public RaceFinishedState() : base()
		{
		}

		public override void OnDisable2()
		{
			base.OnDisable2();
			this.PendingMessages.Clear();
			this.BonusCode = System.String.Empty;
			this.resultDelay = 5f;
			this.inputReleased = false;
			this.rankRows.Clear();
			this.PreviousResult = null;
			this.PendingMessage = null;
		}

		public override void OnEnable2()
		{
			base.OnEnable2();
			this.LoadXml((S.ConsoleState)GuiReader.LoadGui("StateGameRaceFinished"));
			ButtonRestart.OnClick = new System.Action<Magic.Gui.Unity.Controls.Button>(delegate(Magic.Gui.Unity.Controls.Button button)
			{
				this.Restart();
			});
			ButtonReplay.OnClick = new System.Action<Magic.Gui.Unity.Controls.Button>(delegate(Magic.Gui.Unity.Controls.Button button)
			{
				this.LeaveResults(true);
			});
			ButtonStartMenu.OnClick = new System.Action<Magic.Gui.Unity.Controls.Button>(delegate(Magic.Gui.Unity.Controls.Button button)
			{
				this.LeaveResults(false);
			});
			ButtonRanking.OnClick = new System.Action<Magic.Gui.Unity.Controls.Button>(delegate(Magic.Gui.Unity.Controls.Button button)
			{
				this.ToggleRanking();
			});
			CanvasMenu.IsVisible = false;
			RaceGameState aT = State.GetState<RaceGameState>();
			this.isTournament = ((global::Client.Screens.IRaceContext)aT).GetRaceType() == Magic.Game.Common.User.RaceType.TOURNAMENT;
			this.isTraining = ((global::Client.Screens.IRaceContext)aT).GetRaceType() == Magic.Game.Common.User.RaceType.TRAINING;
			System.Boolean flag = true;
			if (this.PreviousResult != null)
			{
				flag = (aT.B().A().BF.FinalTime < this.PreviousResult.rq);
			}
			UnityEngine.GameObject gameObject = UnityEngine.GameObject.Find("EndPosition");
			if (gameObject != null)
			{
				aT.B().A().A(new global::GameServer.PositionSample(gameObject.transform.position), new global::GameServer.Float4(gameObject.transform.rotation));
				aT.B().A().Bg.By = flag;
				aT.B().A().BD = Skier.SkierStatus.FINISHANIMATION;
				UnityEngine.GameObject gameObject2 = UnityEngine.GameObject.Find("EndCamera");
				if (gameObject2 != null)
				{
					aT.B().cW.GetComponent<SmoothFollowGame>().Pause = true;
					UnityEngine.Transform transform = aT.B().cW.transform;
					transform.parent = gameObject2.transform;
					transform.localPosition = UnityEngine.Vector3.zero;
					transform.localRotation = UnityEngine.Quaternion.identity;
					transform.localScale = UnityEngine.Vector3.one;
				}
			}
			this.CanvasRankingRoot.IsVisible = false;
			State.GetState<global::GameServer.AdTextureCache>().f();
			if (aT.i())
			{
				return;
			}
			if (this.isTraining)
			{
				this.LabelRankTitle.SetText(global::b.Localization.a("LabelTraining"));
				this.CanvasRankingSwitch.IsVisible = false;
				global::Client.Screens.RaceData bF = aT.B().A().BF;
				this.isNewBest = (this.PreviousResult == null || bF.FinalTime <= this.PreviousResult.rq);
				C.GetRankingCommand.RankingEntry item = new C.GetRankingCommand.RankingEntry
				{
					Name = bF.Track.Label,
					Tag = bF.Track.Edition,
					Level = bF.FinalTime,
					Id = ((!this.isNewBest) ? 2 : 1),
					Score = -1f
				};
				System.Collections.Generic.List<C.GetRankingCommand.RankingEntry> list = new System.Collections.Generic.List<C.GetRankingCommand.RankingEntry>
				{
					item
				};
				if (this.PreviousResult != null)
				{
					C.GetRankingCommand.RankingEntry previousEntry = new C.GetRankingCommand.RankingEntry
					{
						Name = this.PreviousResult.rT.Label,
						Tag = this.PreviousResult.rT.Edition,
						Level = this.PreviousResult.rq,
						Id = ((!this.isNewBest) ? 1 : 2),
						Score = -1f
					};
					if (this.isNewBest)
					{
						list.Add(previousEntry);
					}
					else
					{
						list.Insert(0, previousEntry);
					}
				}
				this.ShowRanking(list);
				if (this.isNewBest)
				{
					XmlGameUserConfig xmlGameUserConfig = (XmlGameUserConfig)State.GetState<global::Client.Screens.UserConfigState>().Config();
					XmlGameUserConfig.GhostDataPair ghostDataPair = System.Linq.Enumerable.FirstOrDefault<XmlGameUserConfig.GhostDataPair>(xmlGameUserConfig.TrainingGhosts, (XmlGameUserConfig.GhostDataPair pair) => pair.Track == ((global::Client.Screens.IRaceContext)aT).GetTrack() && pair.Weather == ((global::Client.Screens.IRaceContext)aT).GetWeather());
					if (ghostDataPair != null)
					{
						ghostDataPair.Data = bF.Serialize();
					}
					else
					{
						xmlGameUserConfig.TrainingGhosts.Add(new XmlGameUserConfig.GhostDataPair
						{
							Data = bF.Serialize(),
							Track = ((global::Client.Screens.IRaceContext)aT).GetTrack(),
							Weather = ((global::Client.Screens.IRaceContext)aT).GetWeather()
						});
					}
					State.GetState<global::Client.Screens.UserConfigState>().Save();
				}
			}
			else
			{
				this.showInternational = false;
				this.ToggleRanking();
				this.LabelRankTitle.SetText((!this.isTournament) ? global::b.Localization.a("LabelQualification") : global::b.Localization.a("LabelTournament"));
				this.UpdateCompetitionRanks();
			}
			this.LabelRankTitleSub.SetText(global::b.Localization.a(((global::Client.Screens.IRaceContext)aT).GetTrack()));
		}

		public override void OnPreUpdate()
		{
			base.OnPreUpdate();
			if (!UnityEngine.Input.anyKey)
			{
				this.inputReleased = true;
			}
			else if (this.inputReleased)
			{
				this.resultDelay = 0f;
			}
			if (this.resultDelay > 0f)
			{
				this.resultDelay -= UnityEngine.Time.deltaTime;
			}
			else
			{
				this.ShowRankingWhenReady();
			}
		}

		private void ShowRanking(System.Collections.Generic.IList<global::GameServer.GetRankingCommand.RankingEntry> entries)
		{
			if (entries == null || entries.Count <= 0)
			{
				return;
			}
			foreach (Magic.Gui.Unity.Controls.Canvas canvas in this.rankRows)
			{
				canvas.RemoveFromParent();
			}
			this.rankRows.Clear();
			System.Int32 num = (global::b.AppLog.d() != MagicPlatform.MOBILE) ? entries.Count : System.Math.Min(entries.Count, 9);
			System.Single? num2 = this.CanvasRank.GetOffsetY();
			for (System.Int32 i = 1; i < num; i++)
			{
				Magic.Gui.Unity.Controls.Canvas canvas2 = this.CanvasRank.Clone(true) as Magic.Gui.Unity.Controls.Canvas;
				if (canvas2 != null)
				{
					if (num2 != null)
					{
						num2 = num2 + this.CanvasRank.GetHeight();
					}
					canvas2.SetOffsetY(num2);
					canvas2.SetEnabled(i < entries.Count);
					if (canvas2.isEnabled())
					{
						this.FillRankRow(canvas2, entries[i], i);
					}
					this.CanvasRank.GetParent().AddChild(canvas2);
					this.rankRows.Add(canvas2);
				}
			}
			this.FillRankRow(this.CanvasRank, entries[0], 0);
		}

		private void FillRankRow(Magic.Gui.Unity.Controls.Control row, global::GameServer.GetRankingCommand.RankingEntry entry, System.Int32 index)
		{
			RaceGameState race = State.GetState<RaceGameState>();
			System.String ro = race.B().A().BF.Track.Label;
			Magic.Gui.Unity.Controls.Image image = row.GetControlById<Magic.Gui.Unity.Controls.Image>("ImageBg");
			Magic.Gui.Unity.Controls.Image image2 = row.GetControlById<Magic.Gui.Unity.Controls.Image>("ImageBgHl");
			if (image != null && image2 != null)
			{
				System.Boolean flag = ro == entry.Name;
				if (((global::Client.Screens.IRaceContext)race).GetRaceType() == Magic.Game.Common.User.RaceType.TRAINING)
				{
					flag &= ((!this.isNewBest) ? (index == 1) : (index == 0));
				}
				image.IsVisible = !flag;
				image2.IsVisible = flag;
			}
			Magic.Gui.Unity.Controls.Label label = row.GetControlById<Magic.Gui.Unity.Controls.Label>("LabelRank");
			if (label != null)
			{
				label.SetText(entry.Id.ToString());
			}
			Magic.Gui.Unity.Controls.Image image3 = row.GetControlById<Magic.Gui.Unity.Controls.Image>("ImageFlag");
			if (image3 != null)
			{
				XmlAppEdition edition = ConfigApp.Get<XmlAppSectionEditions>().GetEdition(entry.Tag);
				image3.Texture = this.GetFlagTexture(edition);
			}
			label = row.GetControlById<Magic.Gui.Unity.Controls.Label>("LabelName");
			if (label != null)
			{
				label.SetText(entry.Name);
			}
			label = row.GetControlById<Magic.Gui.Unity.Controls.Label>("LabelPercent");
			if (label != null && entry.Score >= 0f)
			{
				label.SetText(entry.Score + "%");
			}
			label = row.GetControlById<Magic.Gui.Unity.Controls.Label>("LabelResult");
			if (label != null)
			{
				label.SetText(this.FormatTime(entry.Level / 1000f));
			}
		}

		private UnityEngine.Texture2D GetFlagTexture(XmlAppEdition edition)
		{
			System.String text = "International";
			if (edition != null && edition.Country != (int)XmlAppEdition.CountryCode.INTERNATIONAL)
			{
				text = edition.Country.ToString();
			}
			return global::App.AssetBundles.AssetBundleManager.FindAsset("Gui/Textures/Flag" + text + ".png") as UnityEngine.Texture2D;
		}

		private void LeaveResults(System.Boolean replay)
		{
			if (replay)
			{
				RaceGameState race = State.GetState<RaceGameState>();
				U.RaceEntryState raceEntry = State.GetState<U.RaceEntryState>();
				raceEntry.RaceOptions = race.B().A().BF;
				this.ChangeState<U.RaceEntryState>();
			}
			else
			{
				this.ChangeState<U.StartMenuState>();
			}
		}

		private void Restart()
		{
			this.ChangeState<global::SkiRacing.RaceLoadState>();
		}

		private System.Boolean ShowNextMessage()
		{
			if (!System.String.IsNullOrEmpty(this.BonusCode))
			{
				System.String text = global::b.Localization.a("LabelBonuscodeMessage", null);
				if (!System.String.IsNullOrEmpty(text))
				{
					text = text.Replace("[bonuscode]", this.BonusCode);
				}
				else
				{
					text = this.BonusCode;
				}
				this.AddChild<global::Client.Screens.MessageState>();
				State.GetState<global::Client.Screens.MessageState>().Text.SetText(text);
				this.BonusCode = System.String.Empty;
				return true;
			}
			if (this.PendingMessages.Count > 0)
			{
				System.String text2 = this.PendingMessages[0];
				this.PendingMessages.RemoveAt(0);
				this.AddChild<global::Client.Screens.MessageState>();
				State.GetState<global::Client.Screens.MessageState>().Text.SetText(text2);
				return true;
			}
			if (!System.String.IsNullOrEmpty(this.PendingMessage))
			{
				this.AddChild<global::Client.Screens.MessageState>();
				State.GetState<global::Client.Screens.MessageState>().Text.SetText(this.PendingMessage);
				this.PendingMessage = null;
				return true;
			}
			return false;
		}

		private void ToggleRanking()
		{
			this.showInternational = !this.showInternational;
			if (this.showInternational)
			{
				this.ImageRanking.Texture = global::App.AssetBundles.AssetBundleManager.FindAsset("Gui/Textures/FlagInternational.png") as UnityEngine.Texture2D;
			}
			else
			{
				this.ImageRanking.Texture = this.GetFlagTexture(State.GetState<global::GameServer.EditionSettings>().Edition);
			}
			this.ShowRanking((!this.showInternational) ? this.NationalRankings : this.InternationalRankings);
			if (!this.GetGui().n())
			{
				this.CanvasRanking.Relayout();
			}
		}

		private System.String FormatTime(System.Single seconds)
		{
			System.Int32 num = (System.Int32)(seconds / 60f);
			seconds -= (float)(num * 60);
			return num + ":" + seconds.ToString("00.000");
		}

		private void ShowRankingWhenReady()
		{
			if (this.CanvasRankingRoot.IsVisible)
			{
				return;
			}
			if (((ControlNode)this).HasChild((ControlNode controlNode) => controlNode is global::Client.Screens.MessageState))
			{
				return;
			}
			if (State.GetState<RaceGameState>().i())
			{
				this.CanvasMenu.IsVisible = true;
			}
			else if (this.isTraining || !this.ShowNextMessage())
			{
				State.GetState<RaceGameState>().Ds.a();
				this.CanvasRankingRoot.IsVisible = true;
				this.CanvasMenu.IsVisible = true;
			}
		}

		private void UpdateCompetitionRanks()
		{
			if (State.GetState<ModeGameMenu>().CompetitionRanks == null)
			{
				State.GetState<ModeGameMenu>().CompetitionRanks = new System.Collections.Generic.Dictionary<System.Int32, C.RankInfo>();
			}
			global::SkiRacing.IRaceResult bF = State.GetState<RaceGameState>().B().A().BF;
			System.String ro = bF.rT.Label;
			if (this.NationalRankings == null)
			{
				return;
			}
			for (System.Int32 i = 0; i < this.NationalRankings.Count; i++)
			{
				if (this.NationalRankings[i].Name.Equals(ro))
				{
					if (((global::Client.Screens.IRaceContext)State.GetState<RaceGameState>()).GetRaceType() == Magic.Game.Common.User.RaceType.TOURNAMENT || ((global::Client.Screens.IRaceContext)State.GetState<RaceGameState>()).GetRaceType() == Magic.Game.Common.User.RaceType.TOURNAMENT_CLOSED)
					{
						System.Int32 key = ((global::Client.Screens.IRaceContext)State.GetState<RaceGameState>()).GetTournamentId();
						C.RankInfo rankInfo;
						if (State.GetState<ModeGameMenu>().CompetitionRanks.TryGetValue(key, out rankInfo))
						{
							rankInfo.Tier = this.NationalRankings[i].Level;
							rankInfo.Rank = this.NationalRankings[i].Id;
						}
						else
						{
							State.GetState<ModeGameMenu>().CompetitionRanks.Add(key, new C.RankInfo
							{
								Id = key,
								IsFeatured = true,
								IsOpen = true,
								Tier = this.NationalRankings[i].Level,
								Rank = this.NationalRankings[i].Id
							});
						}
					}
					else
					{
						for (System.Int32 j = 0; j < this.CompetitionIds.Count; j++)
						{
							System.Int32 num = this.CompetitionIds[j];
							C.RankInfo rankInfo2;
							State.GetState<ModeGameMenu>().CompetitionRanks.TryGetValue(num, out rankInfo2);
							if (rankInfo2 != null)
							{
								rankInfo2.IsFeatured = true;
							}
							else
							{
								State.GetState<ModeGameMenu>().CompetitionRanks.Add(num, new C.RankInfo
								{
									Id = num,
									IsFeatured = true,
									IsOpen = true,
									Tier = 0,
									Rank = 0
								});
							}
						}
					}
				}
			}
		}
	}
}
