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
        protected float TimeLimit;

        #endregion

        public override void SubmitResult()
        {
            Time.timeScale = 1.0f;

            UncheckedGamesRequest.UncheckedGame validateThisResult = SG.Games[Sf];

            bool validResult = true;
            
            if (validateThisResult.GameId != Skier.PlayerSkier.BF.FinalTime)
            {
                AppLog.a("validation failed, final time does not match");
                validResult = false;
            }

            if (Skier.AccumulatedTime > TimeLimit)
            {
                AppLog.a("validation failed, final time is wrong");
                validResult = false;
            }

            if (Skier.PlayerSkier.BD == PlayerController.SkierStatus.CRASHING)
            {
                AppLog.a("validation failed, skier crashed");
                validResult = false;
            }

            if (Skier.PlayerSkier.IsStopped())
            {
                AppLog.a("skier missed flag, validation done");
                validResult = false;
            }
            
            int resultStatus = (int) EventStatus.FINISHED;

            if (!validResult)
            {
                resultStatus = (int)EventStatus.INVALID;
            }
            else
            {
                AppLog.a("validation succeeded");
            }

            if (SF)
            {
                SH = validateThisResult.Quantity + 1;

                SI = Dy.SK;
                return;
            }
            
            validateThisResult.IsChecked = validResult;

            SetCheckedGameRequest rgscdc = null;

            if (SD > -1)
            {
                rgscdc = new SetCheckedGameRequest(this, SD, validateThisResult.Name, resultStatus, string.Empty, validateThisResult.Level);
            }
            else
            {
                rgscdc = new SetCheckedGameRequest(this, e(), (int)SE, validateThisResult.Name, resultStatus, string.Empty, validateThisResult.Level);
            }

            Sf++;

            AppLog.a("sending setcheckedgame " + validResult);

            State.GetState<StateNetworkTransfer>().AddCommand(rgscdc);
            AddChild<StateNetworkTransfer>();
        }

        #region load track
        public override void LoadTrack()
        {
            GameObject gameObject = GameObject.Find("Track");
            Skier = new PhysicManager( gameObject, Sd );
            Skier.Reset();
            Skier.CreateSkier(Race, false);
        }

        public override void ParseRaceData(UncheckedGamesRequest.UncheckedGame game)
        {
            if (IRaceResult.TryLoad(game.Comment, out Race))
            {
                TimeLimit = Race.FinalTime / 1000.0f + 1.0f; 
                DisposeSkier();
                LoadTrack();
                Skier.StartRace();
                SI = Dy.Sk;
            }
            else
            {
                AppLog.A("could not parse racedata '" + game.Comment + "', disqualifying");
                SI = Dy.SL;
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
		    
		    a(0);
            AppLog.a(LogCat.PHYSICS, "start loading track " + Sd);
		    A(Sd, false);
		    a("Physic" + Sd);
		    GameObject skierRoot = GameObject.Find("SkierScene");
		    if (! skierRoot)
		    {
		        A("Skier", true);
		    }
		    if (! State.GetState<LoadingState>().IsOpen())
		    {
		        AddChild(State.GetState<LoadingState>());
		        State.GetState<LoadingState>().ExitOnFinish = false;
		    }
		    //init the world
	        AdTextureBinding done = new AdTextureBinding(EnableAudioListener);
		    A("InitWorld", done);
	    }

        protected override void SendLogin()
        {
            base.SendLogin();

            AppLog.a("sending login");
            State.GetState<StateNetworkTransfer>().AddCredentialsLogin(Sc, AppLog.B(SC));
            AddChild<StateNetworkTransfer>();
        }
        
        override public void UpdateRace()
        {
            if (Skier != null)
            {
                Time.timeScale = 99;
				Skier.Update();
				if(((PlayerController)Skier.PlayerSkier).C())
				{
					SI = Dy.SL;
				} 
				if (Skier.PlayerSkier.BD == PlayerController.SkierStatus.CRASHING)
				{
	                SI = Dy.SL;
				}
				
				if (Skier.PlayerSkier.IsStopped())
				{
				   SI = Dy.SL; 
				}
				
	            if (Skier.AccumulatedTime > TimeLimit)
	            {
	                SI = Dy.SL;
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
                Skier.Restart();
		        Skier = null;
            }
        }
        #endregion

        bool EnableAudioListener()
        {
            AudioListener track = AppLog.A("Track", true);
            if (track == null)
            {
                AppLog.A("EnableAudioListener: listener not found in Track.");
            }

            GameObject trackGameObject = GameObject.Find("Track");

            if (trackGameObject == null)
            {
                AppLog.A("track root is missing");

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
