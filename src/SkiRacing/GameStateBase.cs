using App.AssetBundles;
using Client.Screens;
using GameServer;
using Magic.Game.Common.User;

namespace SkiRacing
{
    /// <summary>
    /// The result checker's state machine (RaceGame_client runs its races). Once its scenes are loaded it logs in
    /// with the checker's account (Sc, SC), then fetches the unchecked games of the competition (the tournament SD,
    /// else the qualifying on the track Sd in the weather SE) from the ranking place SH on (SK), re-simulates each
    /// of them (Sk) and submits its verdict (SL), then the next game; after the last one it fetches again, and it
    /// closes when none are left. In the mode SF it submits nothing: it only walks on to the place after each game.
    /// </summary>
    public abstract class GameStateBase : State
    {
        /// <summary>What the checker does next: fetch games, race the one checked, submit the verdict.</summary>
        public enum CheckerStep
        {
            SK,
            Sk,
            SL
        }

        /// <summary>The verdict on a game, as setcheckedgame's level.</summary>
        public enum EventStatus
        {
            FINISHED,
            INVALID
        }

        /// <summary>
        /// Each fetch asks for at most this many games from the place SH on; once the batch is used
        /// up, another fetch follows.
        /// </summary>
        private const int GamesPerRequest = 10;

        public string Sc;
        public string SC;
        public string Sd;
        public Weather SE;
        /// <summary>
        /// -1 selects the qualifying fetch by track and weather; any value above -1 is sent as a
        /// tournament id.
        /// </summary>
        public int SD = -1;
        public bool SF;
        public int SH;

        public UncheckedGamesRequest SG;
        public int Sf;
        public CheckerStep SI;

        public abstract void SubmitResult();

        public abstract void LoadTrack();

        public abstract void ParseRaceData(UncheckedGamesRequest.UncheckedGame game);

        public abstract void UpdateRace();

        /// <summary>The games are fetched once the checker is logged in.</summary>
        protected virtual void SendLogin()
        {
            // Without an override, nothing is sent to log in: the games are fetched on the next
            // update.
            SI = CheckerStep.SK;
        }

        public override void OnEnable2()
        {
            base.OnEnable2();
            // the skiers are made for the race's track and weather (PhysicManager.CreateSkier): those of the games
            RaceGameState race = State.GetState<RaceGameState>();
            race.TrackName = Sd;
            race.Weather = SE;
        }

        /// <summary>Steps the checker, unless it waits for the loading or the server.</summary>
        public override void OnUpdate2()
        {
            base.OnUpdate2();
            // While any child is open, such as the transfer FetchGames adds, nothing steps;
            // OnChildClosed moves on when it closes.
            if (GetChild(0) != null)
            {
                return;
            }
            switch (SI)
            {
                case CheckerStep.SK:
                    FetchGames();
                    break;
                case CheckerStep.Sk:
                    UpdateRace();
                    break;
                case CheckerStep.SL:
                    SubmitResult();
                    break;
            }
        }

        public override void OnChildClosed(ControlNode node)
        {
            base.OnChildClosed(node);
            // The loading screen closing means the scenes are there, so the login comes next.
            if (node is LoadingState)
            {
                SendLogin();
                return;
            }
            StateNetworkTransfer transfer = node as StateNetworkTransfer;
            if (transfer == null)
            {
                return;
            }
            if (transfer.GetIsDone())
            {
                global::b.AppLog.Error("checker: the server request failed, the checking ends");
                Close();
                return;
            }
            if (transfer.GetCommand<UncheckedGamesRequest>() != null)
            {
                // An empty batch means no unchecked games are left, and the checker closes.
                if (SG.Games.Count == 0)
                {
                    global::b.AppLog.Log("checker: no unchecked games left");
                    Close();
                    return;
                }
                // A new batch starts at its first game.
                Sf = 0;
            }
            else if (transfer.GetCommand<SetCheckedGameRequest>() == null)
            {
                // logged in: the games are fetched next
                return;
            }
            // After a fetch or a submitted verdict, the game at Sf is parsed; once Sf is past the
            // batch, the next batch is fetched.
            if (Sf < SG.Games.Count)
            {
                ParseRaceData(SG.Games[Sf]);
            }
            else
            {
                SI = CheckerStep.SK;
            }
        }

        private void FetchGames()
        {
            if (SD > -1)
            {
                // Tournament request: by tournament id, with no track or weather.
                SG = new UncheckedGamesRequest(this, SD, int.MaxValue, SH, 0, GamesPerRequest);
            }
            else
            {
                // Qualifying request: by the track's id and the weather's enum value.
                SG = new UncheckedGamesRequest(this, GetTrackId(), (int)SE, int.MaxValue, SH, 0, GamesPerRequest);
            }
            // The request goes onto the shared transfer state before the transfer child opens;
            // OnUpdate2 waits until that child closes.
            State.GetState<StateNetworkTransfer>().AddCommand(SG);
            AddChild<StateNetworkTransfer>();
        }

        /// <summary>The id of the track Sd.</summary>
        public int GetTrackId()
        {
            return State.GetState<EditionSettings>().GetTrackId(Sd);
        }

        /// <summary>The games are fetched from this ranking place on.</summary>
        public void SetStartPlace(int place)
        {
            SH = place;
        }

        /// <summary>Loads an asset bundle; one that can't be had is logged.</summary>
        public void LoadBundle(string bundle)
        {
            State.GetState<AssetBundleManager>().LoadBundle(this, bundle,
                delegate { global::b.AppLog.Log(LogCat.STREAMING, "checker: bundle " + bundle + " loaded"); },
                delegate { global::b.AppLog.Error(LogCat.STREAMING, "checker: bundle " + bundle + " could not be loaded"); });
        }

        /// <summary>Runs the task once the loading is done.</summary>
        public void QueueTask(string name, PostLoadingAction task)
        {
            State.GetState<AssetBundleManager>().QueuePostLoadingAction(this, name, task,
                delegate { global::b.AppLog.Log(LogCat.STREAMING, "checker: " + name + " done"); },
                delegate { global::b.AppLog.Error(LogCat.STREAMING, "checker: " + name + " failed"); });
        }
    }
}
