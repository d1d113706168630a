using System;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using UnityEngine;
using b;
using Persistence;
using App.AssetBundles;

namespace Client.Screens
{
    public class LoadingState : State
    {
        public Button ButtonCancelLoading;
        public Canvas CanvasCancelLoading;
        public Image ImageBackground;
        public Image ImageLoading;
        public Label LabelPercentage;
        public Label LabelTitel;
        public bool IsLoadingReady;
        public bool ExitOnFinish;
        private static string loadingTitle;
        private static string preparingTitle;
        private bool stopped;

        public LoadingState()
        {
        }

        public override void OnDisable2()
        {
            IsLoadingReady = false;
            CoroutineRunner.A();
            loadingTitle = string.Empty;
            preparingTitle = string.Empty;
            base.OnDisable2();
        }

        public override void OnEnable2()
        {
            base.OnEnable2();
            SetPersistent(true);
            IsModal = false;
            ExitOnFinish = true;
            stopped = false;
            SetBusy(true);
            if (IsLoadingReady)
            {
                StartLoading();
            }
            else
            {
                CoroutineRunner.A(StartLoading, 0.5);
            }
        }

        public override void OnEvent(object k, ref bool l)
        {
            base.OnEvent(k, ref l);
            if (k is bS)
            {
                ControlNode.GetRoot().ForEachChild(CloseStates);
                stopped = true;
            }
        }

        public override void OnBackPressed(ref bool k)
        {
            k = true;
            if (CanvasCancelLoading != null && CanvasCancelLoading.IsVisible && ButtonCancelLoading != null && ButtonCancelLoading.IsVisible && ButtonCancelLoading.isEnabled())
            {
                CancelLoading();
            }
        }

        public override void UpdateLoadingPhase()
        {
            base.UpdateLoadingPhase();
            if (stopped)
            {
                return;
            }
            switch (ControlNode.GetRoot().GetLoadingPhase())
            {
                case LoadingPhase.BUNDLES:
                    break;
                case LoadingPhase.POSTACTIONS:
                    if (GetGui() == null)
                    {
                        StartLoading();
                        CoroutineRunner.A();
                    }
                    break;
                case LoadingPhase.FINISHED:
                    if (ExitOnFinish)
                    {
                        ((ControlNode)this).GetParent().Close();
                    }
                    else
                    {
                        Close();
                    }
                    break;
                default:
                    AppLog.F();
                    break;
            }
            if (GetGui() != null)
            {
                UpdateProgress();
            }
        }

        protected virtual void StartLoading()
        {
            if (!((ControlNode)this).IsOpen() || GetGui() != null)
            {
                return;
            }
            LoadXml((ConsoleState)GuiReader.LoadGui("StateLoading"));
            if (GetGui() != null)
            {
                GetGui().ss = UpdateProgress;
                GetGui().A();
            }
            ButtonCancelLoading.OnClick = OnCancelClicked;
            SetBusy(false);
            IsModal = true;
            UpdateProgress();
        }

        private void CancelLoading()
        {
            ControlNode.root.BroadcastCancel();
        }

        private void CloseStates(ControlNode k)
        {
            var l = k as State;
            if (l == null)
            {
                k.ForEachChild(CloseStates);
                return;
            }
            if (!l.IsPersistent())
            {
                l.Close();
            }
            k.ForEachChild(CloseStates);
        }

        private void UpdateProgress()
        {
            if (string.IsNullOrEmpty(loadingTitle))
            {
                loadingTitle = Localization.a(LabelTitel.GetI18NId());
            }
            if (string.IsNullOrEmpty(preparingTitle))
            {
                preparingTitle = Localization.a(LabelTitel.GetI18NId() + ".Preparing");
            }
			
			Int32 num, num2, num3, num4;

            State.GetState<AssetBundleManager>().GetLoadingStatistics(out num, out num2, out num3, out num4);
			
            bool flag = num2 > 0 && num < num2;
            float num5 = flag ? Mathf.Clamp01(num / (float)num2) : ((num4 <= 0) ? 1f : Mathf.Clamp01(num3 / (float)num4));
            LabelPercentage.IsVisible = (CanvasCancelLoading.IsVisible = flag);
            LabelPercentage.SetText(!flag ? string.Empty : Cp.A(num, num2));
            int num6 = Mathf.FloorToInt(Time.time) % 4;
            string text = (ControlNode.GetRoot().GetLoadingPhase() != LoadingPhase.POSTACTIONS) ? loadingTitle : preparingTitle;
            LabelTitel.SetText(text.PadRight(num6 + text.Length, '.'));
            ImageLoading.Width = ImageBackground.GetRect().width * num5;
            ImageLoading.IsVisible = ((!flag || AppLog.d() != MagicPlatform.MOBILE) && ImageLoading.GetRect().width > 0f);
        }

        private void OnCancelClicked(Button k)
        {
            CancelLoading();
        }
    }
}
