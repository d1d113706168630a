/*
 * Lets the player pick a screen resolution and fullscreen mode, then apply them. The pending
 * width, height and fullscreen choice start from the current screen, and the Inc/Dec buttons step
 * through Screen.resolutions. OnUpdate2 enables Apply only while the choice differs from the live
 * screen. Apply writes the choice into the user config object and calls Screen.SetResolution.
 */
using Magic.Game.Common.User;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using UnityEngine;

namespace Client.Screens
{
    public class ResolutionOptions : State
    {
        public Button ButtonResApply;
        public Button ButtonResDec;
        public Button ButtonResInc;
        public Label LabelRes;
        public RadioButton RadioButtonFullscreen;
        /// <summary>
        /// Pending resolution, shown in LabelRes; it reaches the screen only on Apply.
        /// </summary>
        private int resolutionHeight;
        private int resolutionWidth;

        public ResolutionOptions()
        {
        }

        public override void OnEnable2()
        {
            this.SetGui(GuiReader.LoadGui("StateMenuOptionsGraphics"));
            this.RadioButtonFullscreen.Selected = Screen.fullScreen;
            this.resolutionWidth = Screen.width;
            this.resolutionHeight = Screen.height;
            this.LabelRes.SetText(this.resolutionWidth + "x" + this.resolutionHeight);
            this.ButtonResApply.OnClick = this.OnApplyClicked;
            this.ButtonResInc.OnClick = this.OnIncreaseClicked;
            this.ButtonResDec.OnClick = this.OnDecreaseClicked;
        }

        public override void OnUpdate2()
        {
            if (this.ButtonResApply != null)
            {
                // Apply is active while width, height or fullscreen differs from the live screen
                // values.
                this.ButtonResApply.IsActive = this.resolutionWidth != Screen.width || this.resolutionHeight != Screen.height || this.RadioButtonFullscreen.Selected != Screen.fullScreen;
            }
            base.OnUpdate2();
        }

        private void OnApplyClicked(Button button)
        {
            XmlUserConfig config = State.GetState<UserConfigState>().Config();
            config.ResX = this.resolutionWidth;
            config.ResY = this.resolutionHeight;
            config.Fullscreen = this.RadioButtonFullscreen.Selected;
            Screen.SetResolution(this.resolutionWidth, this.resolutionHeight, this.RadioButtonFullscreen.Selected);
        }

        /// <summary>
        /// An increase takes the first entry, scanning from the start, whose width and height are
        /// both larger than the pending ones. A decrease takes the first entry from the end whose
        /// width and height are both smaller. For example, from 1280x720 an increase skips 1600x720
        /// because its height is not larger, then picks 1920x1080. If no entry qualifies, the
        /// pending value and the label stay unchanged.
        /// </summary>
        private void StepResolution(bool increase)
        {
            int index;
            if (increase)
            {
                for (index = 0; index < Screen.resolutions.Length; index++)
                {
                    if (Screen.resolutions[index].width > this.resolutionWidth && Screen.resolutions[index].height > this.resolutionHeight)
                    {
                        this.resolutionWidth = Screen.resolutions[index].width;
                        this.resolutionHeight = Screen.resolutions[index].height;
                        this.LabelRes.SetText(this.resolutionWidth + "x" + this.resolutionHeight);
                        return;
                    }
                }
            }
            else
            {
                for (index = Screen.resolutions.Length - 1; index >= 0; index--)
                {
                    if (Screen.resolutions[index].width < this.resolutionWidth && Screen.resolutions[index].height < this.resolutionHeight)
                    {
                        this.resolutionWidth = Screen.resolutions[index].width;
                        this.resolutionHeight = Screen.resolutions[index].height;
                        this.LabelRes.SetText(this.resolutionWidth + "x" + this.resolutionHeight);
                        return;
                    }
                }
            }
        }

        private void OnIncreaseClicked(Button button)
        {
            this.StepResolution(true);
        }

        private void OnDecreaseClicked(Button button)
        {
            this.StepResolution(false);
        }
    }
}
