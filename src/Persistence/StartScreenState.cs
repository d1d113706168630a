/*
 * Shows a full-screen Start button. Pressing it attaches the splash state under ControlNode.root
 * unless AppState or the splash state is already open, then closes this state.
 */
using UnityEngine;


namespace Persistence
{
	public class StartScreenState : State
	{
		public static bool Flag;

		public void OnGUI()
		{
		  if (UnityEngine.GUI.Button(new Rect(0f, 0f, UnityEngine.Screen.width, UnityEngine.Screen.height), "Start"))
		  {
		    SplashState splashState = State.GetState<SplashState>();
		    if (!((ControlNode) global::b.AppState.Get()).IsOpen() && !((ControlNode) splashState).IsOpen())
		    {
		      ControlNode.root.AddChild(splashState);
		    }
		    this.Close();
		  }
		}
	}
}
