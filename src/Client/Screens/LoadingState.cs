/*
 * Shows a persistent loading screen while asset bundles download and post-load actions run.
 * OnEnable2 marks the state busy and either builds the GUI at once or schedules StartLoading after
 * a 0.5 delay. UpdateLoadingPhase then follows the root's loading phase: it builds the GUI early
 * if post-actions start first, refreshes progress, and closes the parent or itself when loading
 * finishes. Cancelling broadcasts through the root, and a LoadingCancelledEvent closes every
 * non-persistent state in the tree, while this persistent one stays and stops reacting to phases.
 * The two titles are cached in static fields shared by all instances.
 */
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
        /// <summary>
        /// When true at enable time, the GUI is built immediately instead of after the delay; it is
        /// cleared again on disable.
        /// </summary>
        public bool IsLoadingReady;
        /// <summary>
        /// Reset to true on each enable, so a caller that wants only this screen closed must set it
        /// false after enabling.
        /// </summary>
        public bool ExitOnFinish;
        /// <summary>
        /// Localized titles, looked up lazily in UpdateProgress and cleared on disable so the next
        /// enable looks them up again.
        /// </summary>
        private static string loadingTitle;
        private static string preparingTitle;
        /// <summary>
        /// Set once loading is cancelled; after that UpdateLoadingPhase does nothing beyond the
        /// base call.
        /// </summary>
        private bool stopped;

        public LoadingState()
        {
        }

        public override void OnDisable2()
        {
            IsLoadingReady = false;
            // Stops any still-pending delayed StartLoading.
            CoroutineRunner.Stop();
            loadingTitle = string.Empty;
            preparingTitle = string.Empty;
            base.OnDisable2();
        }

        public override void OnEnable2()
        {
            base.OnEnable2();
            // CloseStates skips persistent states, so this screen survives the close-all on
            // cancel.
            SetPersistent(true);
            IsModal = false;
            ExitOnFinish = true;
            stopped = false;
            // Stays busy until StartLoading has built the GUI.
            SetBusy(true);
            if (IsLoadingReady)
            {
                StartLoading();
            }
            else
            {
                CoroutineRunner.Start(StartLoading, 0.5);
            }
        }

        public override void OnEvent(object evt, ref bool consumed)
        {
            base.OnEvent(evt, ref consumed);
            if (evt is LoadingCancelledEvent)
            {
                // Walks the whole control tree from the root and closes every state not marked
                // persistent.
                ControlNode.root.ForEachChild(CloseStates);
                stopped = true;
            }
        }

        public override void OnBackPressed(ref bool consumed)
        {
            // Back is always swallowed; it cancels only when the cancel button is shown and
            // active, which UpdateProgress allows only while bundles are downloading.
            consumed = true;
            if (CanvasCancelLoading != null && CanvasCancelLoading.Visible && ButtonCancelLoading != null && ButtonCancelLoading.Visible && ButtonCancelLoading.IsActive)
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
            switch (ControlNode.root.GetLoadingPhase())
            {
                case LoadingPhase.BUNDLES:
                    break;
                case LoadingPhase.POSTACTIONS:
                    // Post-actions began before the delayed start fired, so the GUI is built now
                    // and the pending timer is stopped.
                    if (GetGui() == null)
                    {
                        StartLoading();
                        CoroutineRunner.Stop();
                    }
                    break;
                case LoadingPhase.FINISHED:
                    if (ExitOnFinish)
                    {
                        // ExitOnFinish true closes the parent state; false closes only this
                        // loading screen.
                        GetParent().Close();
                    }
                    else
                    {
                        Close();
                    }
                    break;
                default:
                    // Any other phase value is treated as fatal.
                    AppLog.Fatal();
                    break;
            }
            if (GetGui() != null)
            {
                UpdateProgress();
            }
        }

        protected virtual void StartLoading()
        {
            // This guard makes repeated calls harmless: the delayed call and the POSTACTIONS call
            // both arrive here, and only the first one on an open state without a GUI builds it.
            if (!IsOpen() || GetGui() != null)
            {
                return;
            }
            SetGui(GuiReader.LoadGui("StateLoading"));
            if (GetGui() != null)
            {
                // Redraws progress whenever the layout changes, so the bar width follows the
                // background's new size.
                GetGui().OnLayoutChanged = UpdateProgress;
                GetGui().Refresh();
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

        private void CloseStates(ControlNode node)
        {
            var state = node as State;
            if (state == null)
            {
                // Nodes that are not states are only traversed, because their children may still
                // be states.
                node.ForEachChild(CloseStates);
                return;
            }
            if (!state.IsPersistent())
            {
                state.Close();
            }
            // Children are visited even when their parent state was just closed.
            node.ForEachChild(CloseStates);
        }

        private void UpdateProgress()
        {
            // An empty cached value triggers a fresh lookup, for example after OnDisable2 cleared
            // it.
            if (string.IsNullOrEmpty(loadingTitle))
            {
                loadingTitle = Localization.Get(LabelTitel.GetI18NId());
            }
            if (string.IsNullOrEmpty(preparingTitle))
            {
                preparingTitle = Localization.Get(LabelTitel.GetI18NId() + ".Preparing");
            }
			
			Int32 totalDownloaded, totalToBeDownloaded, downloaded, downloading;

            State.GetState<AssetBundleManager>().GetLoadingStatistics(out totalDownloaded, out totalToBeDownloaded, out downloaded, out downloading);
			
            // Bundle mode holds only while something remains to download; for example, 30 of 120
            // gives progress 0.25 and shows the percentage label and cancel canvas.
            bool loadingBundles = totalToBeDownloaded > 0 && totalDownloaded < totalToBeDownloaded;
            // Outside bundle mode the ratio downloaded/downloading is used, and a downloading
            // count of zero or less counts as complete (1).
            float progress = loadingBundles ? Mathf.Clamp01(totalDownloaded / (float)totalToBeDownloaded) : ((downloading <= 0) ? 1f : Mathf.Clamp01(downloaded / (float)downloading));
            LabelPercentage.Visible = (CanvasCancelLoading.Visible = loadingBundles);
            LabelPercentage.SetText(!loadingBundles ? string.Empty : SplashState.FormatProgress(totalDownloaded, totalToBeDownloaded));
            // Cycles from 0 to 3 trailing dots once per second: at Time.time 6.7, 6 % 4 gives two
            // dots.
            int dots = Mathf.FloorToInt(Time.time) % 4;
            string title = (ControlNode.root.GetLoadingPhase() != LoadingPhase.POSTACTIONS) ? loadingTitle : preparingTitle;
            // Padding to the title length plus dots appends exactly that many periods.
            LabelTitel.SetText(title.PadRight(dots + title.Length, '.'));
            ImageLoading.Width = ImageBackground.rect.width * progress;
            // The bar is hidden on mobile during bundle downloads, and whenever its width is zero.
            ImageLoading.Visible = ((!loadingBundles || AppLog.GetPlatform() != MagicPlatform.MOBILE) && ImageLoading.rect.width > 0f);
        }

        private void OnCancelClicked(Button button)
        {
            CancelLoading();
        }
    }
}
