using System.Collections.Generic;
using Client.Screens;
using GameServer;
using Magic.Game.Common.User;
using UnityEngine;

namespace SkiRacing
{
    /// <summary>
    /// The race mode: the track, weather and race type chosen in the menu (from the user config), the
    /// track's physics, the HUD and the input, the player's run and the ghost raced beside it, the server
    /// game of a competition and the replay. Its children are the race screens; going back to the menu
    /// goes through the loading screen (ChildHostState).
    /// </summary>
    public class RaceGameState : ChildHostState, IRaceContext
    {
        public string TrackName;
        public Weather Weather;
        public RaceType RaceType;
        public int TournamentId;
        /// <summary>
        /// Skiers are made in high quality unless this is changed.
        /// </summary>
        public SkierQualityType Quality = SkierQualityType.HIGH;

        public HudController Controls;
        public StartMenuQuick StartMenuQuick;
        public bool ShowGhost;
        public GetGhostCommand.GhostModes GhostMode;
        public string GhostParam;
        public List<GetRankingCommand.RankingEntry> RankingEntries;

        /// <summary>The ghost's run as it was recorded, for its times.</summary>
        public IRaceResult GhostGroup;

        private PhysicManager m_track;
        private VehicleInput m_input;
        private SkierSettings m_skierSettings;
        private string m_ghostData;
        private IRaceResult m_replay;
        private bool m_replayMode;
        private bool m_paused;
        private int m_gameId;
        private float m_gameEnd;

        public int TrackId { get { return State.GetState<EditionSettings>().GetTrackId(TrackName); } }
        public bool IsGhostReplay { get { return ShowGhost && GhostGroup != null; } }

        public override void OnEnable2()
        {
            base.OnEnable2();
            XmlGameUserConfig user = (XmlGameUserConfig)State.GetState<UserConfigState>().Config();
            TrackName = user.TrackName;
            Weather = (Weather)user.Weather;
            RaceType = (RaceType)user.RaceType;
            TournamentId = user.TournamentId;
            ShowGhost = user.ShowGhost;
            // NEXT stands unless ParseEnum sets another mode from the config's string.
            GhostMode = GetGhostCommand.GhostModes.NEXT;
            global::b.AppLog.ParseEnum(user.GhostMode, ref GhostMode);
            GhostParam = user.GhostParam;
            // These are cleared so that nothing from an earlier race carries into this one; the
            // skier settings are made again for the new track.
            m_skierSettings = null;
            m_ghostData = null;
            GhostGroup = null;
            m_replayMode = m_paused = false;
            // Game id 0 means no server game, so HasRetries is false. Duration 0 makes the timeout
            // end now. m_track is null here, so no player progress is set.
            SetGame(0, 0f);
            // The track is found below by the object name "Track", so its level has to be loaded
            // by then.
            LoadLevel(TrackName, false);
            LoadLevel("Skier", true);
            Controls = new HudController();
            Controls.FindHudObjects();
            m_input = new VehicleInput();
            m_track = new PhysicManager(GameObject.Find("Track"), TrackName);
            // The start menu is added only while the state is still open.
            if (IsOpen())
                AddChild<StartMenu.StartMenuState>();
        }

        public override void OnDisable2()
        {
            // The track is restarted before it is dropped; OnUpdate2 does nothing once it is null.
            if (m_track != null)
                m_track.Restart();
            m_track = null;
            base.OnDisable2();
        }

        /// <summary>Steps the run: the player's input is recorded into its result, then the physics steps.</summary>
        public override void OnUpdate2()
        {
            base.OnUpdate2();
            if (m_track == null || m_paused)
                return;
            // A replay reads its input from the recorded result, so live input is recorded only
            // outside replay mode. Keys are stamped with the physics step count before the step
            // runs.
            if (!m_replayMode && m_track.PlayerSkier != null)
                m_input.Update(ref m_track.PlayerSkier.RaceResult.KeyEvents, m_track.PhysicsWorld.stepCount);
            m_track.Update();
        }

        public PhysicManager CurrentTrack()
        {
            return m_track;
        }

        /// <summary>The track's data could not be loaded: the race closes.</summary>
        public void OnTrackError()
        {
            Close();
        }

        /// <summary>Runs the action once loading is done.</summary>
        public void QueueTask(string name, PostLoadingAction task)
        {
            State.GetState<App.AssetBundles.AssetBundleManager>().QueuePostLoadingAction(this, name, task, delegate { },
                delegate { global::b.AppLog.Error(LogCat.STREAMING, "race: " + name + " failed"); });
        }

        public VehicleInput GetInput()
        {
            return m_input;
        }

        /// <summary>The touch pad of a mobile player; none on a desktop.</summary>
        public VehicleInput GetTouchPad()
        {
            // A desktop gets null.
            return global::b.AppLog.GetPlatform() == MagicPlatform.MOBILE ? m_input : null;
        }

        // the run

        /// <summary>A new run: the track without skiers, then the player's skier, live or replaying.</summary>
        public void StartRace()
        {
            m_track.Reset();
            // A replay reuses the result given to Prepare; a live run gets a fresh result.
            m_track.CreateSkier(m_replayMode ? m_replay : NewResult(), false);
        }

        public void StopRace()
        {
            m_track.StopReplay();
            m_track.Reset();
        }

        /// <summary>Sets up the replay of a recorded run: its input and positions are read again from the start.</summary>
        public void Prepare(IRaceResult result)
        {
            m_replay = result;
            // Both reading positions go back to 0, so a result that was already played replays
            // from its start.
            result.KeyEvents.RewindEvent(0);
            result.KeyEvents.RewindState(0);
            m_track.Reset();
            m_track.CreateSkier(result, false);
        }

        public void SetReplayMode(bool replay)
        {
            m_replayMode = replay;
        }

        public bool IsLocalGame()
        {
            return m_replayMode;
        }

        public void SetPaused(bool paused)
        {
            m_paused = paused;
        }

        public bool IsPaused()
        {
            return m_paused;
        }

        public bool IsMultiplayer()
        {
            // Every race type but TRAINING counts as multiplayer.
            return RaceType != RaceType.TRAINING;
        }

        public SkierSettings GetSkierSettings()
        {
            // Made on first use from the current track and weather.
            if (m_skierSettings == null)
                m_skierSettings = new SkierSettings(TrackName, Weather);
            return m_skierSettings;
        }

        public void SetSkierSettings(SkierSettings settings)
        {
            m_skierSettings = settings;
        }

        private IRaceResult NewResult()
        {
            Magic.Game.Common.Profile.XmlProfile profile = State.GetState<ProfileController>().Config();
            // Any race type other than TRAINING or QUALIFYING is recorded as a tournament.
            RaceData.DataType kind = RaceType == RaceType.TRAINING ? RaceData.DataType.DATATYPE_TRAINING : RaceType == RaceType.QUALIFYING ? RaceData.DataType.DATATYPE_QUALIFYING : RaceData.DataType.DATATYPE_TOURNAMENT;
            TrackInfo player = new TrackInfo { Name = profile.Player.Nickname, Edition = State.GetState<EditionSettings>().Edition.Id };
            // The result carries the game id from SetGame, which is 0 outside a competition.
            return new IRaceResult(kind, m_gameId, player, new SpeedInfo(), GetSkierSettings());
        }

        // the ghost

        /// <summary>The ghost to race beside, as recorded run data; null for none.</summary>
        public void AddGhost(string data)
        {
            m_ghostData = data;
            IRaceResult ghost;
            // Data that doesn't load leaves GhostGroup null, so IsGhostReplay is false; the raw
            // data is kept anyway.
            GhostGroup = IRaceResult.TryLoad(data, out ghost) ? ghost : null;
        }

        /// <summary>The ghost's skier replays its own copy of the run, so that its recorded times stay.</summary>
        public void InitGhostSimulation()
        {
            IRaceResult ghost;
            // Loading again from the string gives the ghost skier its own result, apart from
            // GhostGroup.
            if (IRaceResult.TryLoad(m_ghostData, out ghost))
            {
                m_track.CreateSkier(ghost, true);
                m_track.UpdateGhostAlpha();
            }
        }

        /// <summary>The player's input is recorded afresh.</summary>
        public void InitGhostRecording()
        {
            m_input = new VehicleInput();
        }

        // the server game of a competition

        /// <summary>The game the server gave: its id seeds the run, its duration limits it.</summary>
        public void SetGame(int gameId, float duration)
        {
            m_gameId = gameId;
            // This is an absolute time. At time 100 s with a duration of 30, it is 130, and
            // RemainingTimeout turns negative after that.
            m_gameEnd = global::b.AppLog.GetTime() + duration;
            if (m_track != null)
                m_track.SetPlayerProgress(gameId);
        }

        public float RemainingTimeout()
        {
            return m_gameEnd - global::b.AppLog.GetTime();
        }

        // IRaceContext

        public RaceType GetRaceType()
        {
            return RaceType;
        }

        public Weather GetWeather()
        {
            return Weather;
        }

        public string GetTrackName()
        {
            return TrackName;
        }

        public int GetTournamentId()
        {
            return TournamentId;
        }

        /// <summary>A competition run needs a server game: one is there until the run is sent.</summary>
        public bool HasRetries()
        {
            // True whenever the game id is not 0.
            return m_gameId != 0;
        }

        public float EndOfLifeTimestamp()
        {
            return m_gameEnd;
        }

        // times

        /// <summary>Milliseconds as m:ss.fff.</summary>
        public static string FormatTime(int milliseconds)
        {
            // 83456 gives "1:23.456". Minutes are not padded: 600000 gives "10:00.000".
            return milliseconds / 60000 + ":" + (milliseconds % 60000 / 1000).ToString("00") + "." + (milliseconds % 1000).ToString("000");
        }

        /// <summary>A difference of milliseconds, signed: +s.fff or -s.fff.</summary>
        public static string FormatTimeDifference(int milliseconds)
        {
            // The sign comes from the value and the digits from its magnitude: -1250 gives
            // "-1.250", and 0 gives "+0.000".
            int magnitude = System.Math.Abs(milliseconds);
            return (milliseconds < 0 ? "-" : "+") + magnitude / 1000 + "." + (magnitude % 1000).ToString("000");
        }

        /// <summary>Seconds as m:ss.f.</summary>
        public static string FormatSeconds(float seconds)
        {
            // This truncates to tenths: 83.47 gives 834, which is "1:23.4".
            int tenths = (int)(seconds * 10f);
            return tenths / 600 + ":" + (tenths % 600 / 10).ToString("00") + "." + tenths % 10;
        }
    }
}
