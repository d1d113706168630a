/*
 * Replays a submitted race on the client to check it. OnEnable2 loads the map scene, its physics
 * bundle and the skier scene. ParseRaceData decodes the stored result and starts a fresh
 * PhysicManager, UpdateRace steps the simulation until the replay ends, and SubmitResult judges
 * the outcome and queues a SetCheckedGameRequest. Stages are advanced by assigning CheckerStep
 * values to SI, and Race, TimeLimit and Skier are shared across them.
 */
using UnityEngine;
using Client.Screens;
using GameServer;
using Tuning;
using b;
using PlayerController = SkiRacing.Skier;

namespace SkiRacing
{
    public class RaceGame_client : GameStateBase
    {
        #region private members

        public PhysicManager Skier;
        protected IRaceResult Race;
        /// <summary>
        /// Limit for AccumulatedTime during the replay, set by ParseRaceData from the recorded
        /// final time.
        /// </summary>
        protected float TimeLimit;

        #endregion

        public override void SubmitResult()
        {
            Time.timeScale = 1.0f;

            UncheckedGamesRequest.UncheckedGame validateThisResult = SG.Games[Sf];

            bool validResult = true;
            
            if (validateThisResult.GameId != Skier.PlayerSkier.RaceResult.FinalTime)
            {
                AppLog.Log("validation failed, final time does not match");
                validResult = false;
            }

            // The comparison is strictly greater, so a replay ending exactly at the limit still
            // passes this check.
            if (Skier.AccumulatedTime > TimeLimit)
            {
                AppLog.Log("validation failed, final time is wrong");
                validResult = false;
            }

            if (Skier.PlayerSkier.Status == PlayerController.SkierStatus.CRASHING)
            {
                AppLog.Log("validation failed, skier crashed");
                validResult = false;
            }

            if (Skier.PlayerSkier.IsStopped())
            {
                AppLog.Log("skier missed flag, validation done");
                validResult = false;
            }
            
            // Any failed check turns the status into INVALID; only when every check passes is it
            // sent as FINISHED.
            int resultStatus = (int) EventStatus.FINISHED;

            if (!validResult)
            {
                resultStatus = (int)EventStatus.INVALID;
            }
            else
            {
                AppLog.Log("validation succeeded");
            }

            // When SF is set, the method returns before IsChecked is written and before Sf
            // advances, so no request is sent for this entry.
            if (SF)
            {
                SH = validateThisResult.Quantity + 1;

                SI = CheckerStep.SK;
                return;
            }
            
            validateThisResult.IsChecked = validResult;

            SetCheckedGameRequest request = null;

            if (SD > -1)
            {
                request = new SetCheckedGameRequest(this, SD, validateThisResult.Name, resultStatus, string.Empty, validateThisResult.Level);
            }
            else
            {
                request = new SetCheckedGameRequest(this, GetTrackId(), (int)SE, validateThisResult.Name, resultStatus, string.Empty, validateThisResult.Level);
            }

            // Sf moves on to the next entry only after the request for the current one has been
            // built.
            Sf++;

            AppLog.Log("sending setcheckedgame " + validResult);

            State.GetState<StateNetworkTransfer>().AddCommand(request);
            AddChild<StateNetworkTransfer>();
        }

        #region load track
        public override void LoadTrack()
        {
            GameObject gameObject = GameObject.Find("Track");
            Skier = new PhysicManager( gameObject, Sd );
            Skier.Reset();
            // Race must already be decoded, so this runs after IRaceResult.TryLoad in
            // ParseRaceData.
            Skier.CreateSkier(Race, false);
        }

        public override void ParseRaceData(UncheckedGamesRequest.UncheckedGame game)
        {
            if (IRaceResult.TryLoad(game.Comment, out Race))
            {
                // FinalTime divided by 1000, plus 1 of slack. Example: 45200 gives a limit of
                // 46.2.
                TimeLimit = Race.FinalTime / 1000.0f + 1.0f; 
                // Any skier from a previous entry is released before a new PhysicManager is built
                // for this race.
                DisposeSkier();
                LoadTrack();
                Skier.StartRace();
                SI = CheckerStep.Sk;
            }
            else
            {
                AppLog.Error("could not parse racedata '" + game.Comment + "', disqualifying");
                SI = CheckerStep.SL;
            }
        }
        #endregion

        #region state machine parts

        override public void OnDisable2 () 
        {
		    DisposeSkier();
            //remove track from scene
            UnityEngine.Object.Destroy(GameObject.Find("Track"));
            base.OnDisable2();
	    }
	    
	    override public void OnEnable2 () 
	    {
		    base.OnEnable2();
		    
		    SetStartPlace(0);
            AppLog.Log(LogCat.PHYSICS, "start loading track " + Sd);
		    LoadLevel(Sd, false);
		    LoadBundle("Physic" + Sd);
		    GameObject skierRoot = GameObject.Find("SkierScene");
		    if (! skierRoot)
		    {
		        LoadLevel("Skier", true);
		    }
		    if (! State.GetState<LoadingState>().IsOpen())
		    {
		        AddChild(State.GetState<LoadingState>());
		        State.GetState<LoadingState>().ExitOnFinish = false;
		    }
		    //init the world
		    QueueTask("InitWorld", new PostLoadingAction(EnableAudioListener));
	    }

        protected override void SendLogin()
        {
            base.SendLogin();

            AppLog.Log("sending login");
            State.GetState<StateNetworkTransfer>().AddCredentialsLogin(Sc, AppLog.GetStringIdentifierChecksum(SC));
            AddChild<StateNetworkTransfer>();
        }
        
        override public void UpdateRace()
        {
            if (Skier != null)
            {
                // Runs the game clock 99 times faster so the replay completes quickly;
                // SubmitResult sets it back to 1.
                Time.timeScale = 99;
				Skier.Update();
				// Finishing, crashing, stopping and exceeding TimeLimit all end the replay the
				// same way, by setting SI to CheckerStep.SL.
				if(Skier.PlayerSkier.HasFinished())
				{
					SI = CheckerStep.SL;
				} 
				if (Skier.PlayerSkier.Status == PlayerController.SkierStatus.CRASHING)
				{
	                SI = CheckerStep.SL;
				}
				
				if (Skier.PlayerSkier.IsStopped())
				{
				   SI = CheckerStep.SL; 
				}
				
	            if (Skier.AccumulatedTime > TimeLimit)
	            {
	                SI = CheckerStep.SL;
	            } 
            }
         }
        #endregion

        #region internal: member test

        /// <summary>
        /// release the physics of the current race
        /// </summary>
        protected void DisposeSkier()
        {
            if (Skier != null)
            {
                // Restart is called before the reference is dropped. A second call with Skier
                // already null does nothing.
                Skier.Restart();
		        Skier = null;
            }
        }
        #endregion

        /// <summary>
        /// Runs as the queued InitWorld step. It returns false only when the Track root is missing;
        /// a missing listener is just logged, and a missing weather object is skipped.
        /// </summary>
        bool EnableAudioListener()
        {
            AudioListener listener = AppLog.SwitchAudioListener("Track", true);
            if (listener == null)
            {
                AppLog.Error("EnableAudioListener: listener not found in Track.");
            }

            GameObject trackGameObject = GameObject.Find("Track");

            if (trackGameObject == null)
            {
                AppLog.Error("track root is missing");

                return false;
            }

            GameObject weather = GameObject.Find("Weather");

            if (weather != null)
            {
                WeatherSwitcher switcher = weather.GetComponent<WeatherSwitcher>();

                if (switcher != null)
                {
                    switcher.ApplyWeather(SE);
                }
            }

            return true;
        }
    }
}
