/*
 * Drives the race heads-up display: it finds the HUD panels, their text and texture parts and the
 * HUD textures, scales them to the screen, and switches panel visibility and the player panel
 * texture as the race moves through its states. FindHudObjects must run before the other members,
 * because it fills the panel fields, the child list used by SaveVisibility and RestoreVisibility,
 * and the pad fields used by UpdatePad and SetPadVisible. HideHud, ShowHud and ToggleHud keep
 * IsVisible in step with the root "Hud" object. SaveVisibility and RestoreVisibility work as a
 * pair: one snapshots each panel's active flag and the other puts the flags back.
 */
#region

using System.Collections.Generic;
using App.AssetBundles;
using b;
using Magic.Gui.Unity.Reader;
using Persistence;
using UnityEngine;
using Object = UnityEngine.Object;

#endregion

namespace SkiRacing
{
    public class HudController : Object
    {
        /// <summary>
        /// Race phases the HUD reacts to. SetState has a branch for every value except
        /// UNINITIALIZED, which Reset returns to so that the next SetState with any real phase
        /// counts as a change.
        /// </summary>
        public enum HudState
        {
            UNINITIALIZED,
            BEFORE_STARTING,
            STARTTAP,
            STARTING,
            RACING,
            PRE_CHECKPOINT,
            CHECKPOINT,
            FINISHED
        }

        /// <summary>
        /// Tells whether the HUD is meant to be shown; ToggleHud reads it to choose between HideHud
        /// and ShowHud.
        /// </summary>
        public bool IsVisible = true;

        public HudState CurrentState = HudState.UNINITIALIZED;

        public GameObject GhostPanel;
        public GUIText GhostText;

        public GameObject OnlineTimePanel;
        public GUIText OnlineTimeText;
        public GUITexture OnlineTimeTexture;

        public GameObject PlayerPanel;
        public GUIText PlayerText;
        public GUITexture PlayerTexture;

        public GameObject ReplayPanel;
        public GUITexture ReplayTexture;

        public GameObject RestartPanel;
        public GUITexture RestartTexture;

        public GameObject ResumePanel;
        public GUITexture ResumeTexture;

        public GameObject SpeedPanel;
        public GUIText SpeedText;
        public GUITexture SpeedTexture;

        /// <summary>
        /// The five textures are loaded by FindHudObjects and freed by DestroyTextures; SetState
        /// and SetTexture put one of them on the player panel.
        /// </summary>
        public Texture2D TextureHudRacing;
        public Texture2D TextureHudTime;
        public Texture2D TextureHudTimeGreen;
        public Texture2D TextureHudTimeRed;
        public Texture2D TextureHudTimeSingle;

        public GUITexture TexturePadBackground;
        public GUITexture TexturePadThumb;

        /// <summary>
        /// Panels whose own active flags SaveVisibility records and RestoreVisibility restores, in
        /// this order; null until FindHudObjects builds it.
        /// </summary>
        private List<GameObject> m_goHudChildren;

        /// <summary>
        /// Thumb size as a fraction of screen width and height, set once by InitControlPad and used
        /// by UpdatePad to clamp the vertical pad position.
        /// </summary>
        private Vector2 m_padThumbSize;

        /// <summary>
        /// Ratios of the current screen to a 960 by 640 base, set by UpdateScale; for example 1920
        /// by 1080 gives 2.0 and 1.6875.
        /// </summary>
        private float m_ratioX;
        private float m_ratioY;

        /// <summary>
        /// The speed text's original line spacing, captured on the first ApplyFonts call; -1 marks
        /// it as not yet captured, so later calls scale from the original value instead of an
        /// already adjusted one.
        /// </summary>
        private float m_textspeedLineSpacing = -1;

        protected Transform backgroundTransform;
        protected Transform thumbTransform;
        /// <summary>
        /// Pending visibility snapshot; null when none has been saved or after RestoreVisibility
        /// has used it.
        /// </summary>
        private Dictionary<GameObject, bool> m_status;

        /// <summary>
        /// After this call the fields refer to destroyed textures until FindHudObjects loads them
        /// again.
        /// </summary>
        public void DestroyTextures()
        {
            Destroy(TextureHudTime);
            Destroy(TextureHudTimeSingle);
            Destroy(TextureHudTimeRed);
            Destroy(TextureHudTimeGreen);
            Destroy(TextureHudRacing);
        }

        /// <summary>
        /// Picks which panels are active and which texture the player panel shows for a new race
        /// phase. showGhost controls the ghost panel and the two-time texture, and isBehind picks
        /// red over green at a checkpoint. A call with the current state returns at once and
        /// changes nothing.
        /// </summary>
        public void SetState(HudController.HudState state, bool showGhost, bool isBehind = true)
        {
            if (CurrentState == state) return;

            AppLog.Log(LogCat.HUD, "Changing to state: " + state);
            CurrentState = state;
            IsVisible = true;

            // With no ghost, the ghost panel is hidden first for every state, but STARTTAP below
            // still sets its own flag active regardless of showGhost.
            if (!showGhost)
            {
                GhostPanel.SetActiveRecursively(false);
            }

            if (CurrentState == HudState.BEFORE_STARTING)
            {
                // Everything is hidden first, so before the start only the player panel, the ghost
                // panel when requested and, in multiplayer only, the replay panel appear.
                HideHud();

                bool online = State.GetState<RaceGameState>().IsMultiplayer();

                PlayerPanel.SetActiveRecursively(true);
                GhostPanel.SetActiveRecursively(showGhost);
                ReplayPanel.SetActiveRecursively(online);

                SetTexture(!showGhost ? TextureHudTimeSingle : TextureHudTime);
            }
            else if (CurrentState == HudState.STARTTAP)
            {
                // These lines set only each panel's own active flag, not its children's, unlike
                // the other branches.
                GhostPanel.active = true;
                PlayerPanel.active = true;
                SpeedPanel.active = true;
            }
            else if (CurrentState == HudState.STARTING)
            {
                GhostPanel.SetActiveRecursively(showGhost);

                SetTexture(!showGhost ? TextureHudTimeSingle : TextureHudTime);
            }
            else if (CurrentState == HudState.RACING)
            {
                GhostPanel.SetActiveRecursively(false);
                SetTexture(TextureHudRacing);

                // The restart panel appears only in a single-player race.
                RestartPanel.SetActiveRecursively(!State.GetState<RaceGameState>().IsMultiplayer());
                SpeedPanel.SetActiveRecursively(true);
            }
            else if (CurrentState == HudState.PRE_CHECKPOINT)
            {
                GhostPanel.SetActiveRecursively(showGhost);
                SetTexture(!showGhost ? TextureHudTimeSingle : TextureHudTime);
            }
            else if (CurrentState == HudState.CHECKPOINT)
            {
                GhostPanel.SetActiveRecursively(showGhost);

                // At a checkpoint without a ghost, the player texture is left as the previous
                // state set it.
                if (showGhost)
                {
                    SetTexture(!isBehind ? TextureHudTimeGreen : TextureHudTimeRed);
                }
            }
            else if (CurrentState == HudState.FINISHED)
            {
                SpeedPanel.SetActiveRecursively(false);
                RestartPanel.SetActiveRecursively(false);
            }
        }

        /// <summary>
        /// Deactivates the whole Hud tree and then reactivates the root alone, so every child is
        /// hidden while the root stays active; GameObject.Find only returns active objects, so this
        /// lets later HideHud and ShowHud calls find the root again.
        /// </summary>
        public void HideHud()
        {
            AppLog.Log(LogCat.HUD, "Hiding Hud");
            var goHud = GameObject.Find("Hud");
            goHud.SetActiveRecursively(false);
            goHud.active = true;
            IsVisible = false;
        }

        /// <summary>
        /// Looks up each panel by name, takes the first GUIText or GUITexture below it, and loads
        /// the five HUD textures. It then builds the child list and sets up the pad, scale and
        /// fonts. UpdateScale has to run before ApplyFonts because ApplyFonts sizes fonts from the
        /// ratios that UpdateScale computes.
        /// </summary>
        public void FindHudObjects()
        {
            SpeedPanel = GameObject.Find("HudSpeed");
            SpeedText = SpeedPanel.GetComponentInChildren<GUIText>();
            PlayerPanel = GameObject.Find("HudPlayer");
            GhostPanel = GameObject.Find("HudGhost");
            GhostText = GhostPanel.GetComponentInChildren<GUIText>();
            OnlineTimePanel = GameObject.Find("HudOnlineTime");
            OnlineTimeText = OnlineTimePanel.GetComponentInChildren<GUIText>();
            OnlineTimeTexture = OnlineTimePanel.GetComponentInChildren<GUITexture>();
            ReplayPanel = GameObject.Find("HudReplay");
            ReplayTexture = ReplayPanel.GetComponentInChildren<GUITexture>();
            RestartPanel = GameObject.Find("HudRestart");
            RestartTexture = RestartPanel.GetComponentInChildren<GUITexture>();
            ResumePanel = GameObject.Find("HudResume");
            ResumeTexture = ResumePanel.GetComponentInChildren<GUITexture>();
            PlayerText = PlayerPanel.GetComponentInChildren<GUIText>();
            PlayerTexture = PlayerPanel.GetComponentInChildren<GUITexture>();
            SpeedTexture = SpeedPanel.GetComponentInChildren<GUITexture>();

            // textures
            TextureHudTime = AssetBundleManager.FindAsset("Gui/Textures/Hud/HudTime.png") as Texture2D;
            TextureHudTimeSingle = AssetBundleManager.FindAsset("Gui/Textures/Hud/HudTimeSingle.png") as Texture2D;
            TextureHudTimeRed = AssetBundleManager.FindAsset("Gui/Textures/Hud/HudTimeRed.png") as Texture2D;
            TextureHudTimeGreen = AssetBundleManager.FindAsset("Gui/Textures/Hud/HudTimeGreen.png") as Texture2D;
            TextureHudRacing = AssetBundleManager.FindAsset("Gui/Textures/Hud/HudRacing.png") as Texture2D;

            m_goHudChildren = new List<GameObject> {
                PlayerPanel,
                GhostPanel,
                OnlineTimePanel,
                SpeedPanel,
                ReplayPanel,
                RestartPanel,
                ResumePanel
            };

            InitControlPad();
            UpdateScale();
            ApplyFonts();
        }

        /// <summary>
        /// Hides the HUD and drops back to UNINITIALIZED, so the next SetState call with any real
        /// phase is applied rather than ignored.
        /// </summary>
        public void Reset()
        {
            AppLog.Log(LogCat.HUD, "Resetting Hud");
            this.HideHud();

            CurrentState = HudState.UNINITIALIZED;
        }

        /// <summary>
        /// Reapplies the saved flag to each listed panel, including its children, and skips panels
        /// that are not in the snapshot. The snapshot is then cleared, so a second call only logs
        /// and returns.
        /// </summary>
        public void RestoreVisibility()
        {
            AppLog.Log(LogCat.HUD, "Restore from status");
            if (m_status == null)
            {
                AppLog.Log(LogCat.HUD, "Status is null");
                return;
            }
            foreach (GameObject obj in m_goHudChildren)
            {
                bool visible;
                if (m_status.TryGetValue(obj, out visible))
                {
                    AppLog.Log(LogCat.HUD, "Restoring hud " + obj + " visible = " + visible);
                    obj.SetActiveRecursively(visible);
                }
            }
            m_status = null;
        }

        /// <summary>
        /// Replaces any earlier snapshot with each listed panel's own active flag; the child list
        /// from FindHudObjects must already exist.
        /// </summary>
        public void SaveVisibility()
        {
            AppLog.Log(LogCat.HUD, "saving hud status");
            m_status = new Dictionary<GameObject, bool>();
            foreach (GameObject obj in m_goHudChildren)
            {
                m_status.Add(obj, obj.active);
            }
        }

        /// <summary>
        /// Rebuilds the HUD fonts at sizes scaled by the width ratio and adjusts the speed text's
        /// line spacing for both ratios.
        /// </summary>
        public void ApplyFonts()
        {
            if (m_textspeedLineSpacing < 0)
            {
                m_textspeedLineSpacing = SpeedText.lineSpacing;
            }

            const int baseFontSize = 20;
            const int basicSpeedFontSize = 20;

            // The cast truncates; a 768-pixel-wide screen gives a ratio of 0.8 and a size of 16,
            // and 1920 gives 40.
            int fontSize = (int)(baseFontSize * m_ratioX);
            int speedFontSize = (int)(basicSpeedFontSize * m_ratioX);

            const string style = "Bold";

            PlayerText.font = GuiHelper.LoadFont("Ubuntu", fontSize, style, "normal");
            GhostText.font = GuiHelper.LoadFont("Ubuntu", fontSize, style, "normal");
            OnlineTimeText.font = GuiHelper.LoadFont("Ubuntu", fontSize, style, "normal");
            SpeedText.font = GuiHelper.LoadFont("Ubuntu", speedFontSize, style, "normal");

            // The result works out to original times (1 - ratioX + ratioY); with an original of 1,
            // ratioX 2 and ratioY 1.6875, that is 1 - 1 + 0.6875 = 0.6875.
            float spacingDiff = m_textspeedLineSpacing * (m_ratioX - 1f) * -1;
            float spacingDiffY = m_textspeedLineSpacing * (m_ratioY - 1f);
            SpeedText.lineSpacing = m_textspeedLineSpacing + spacingDiff + spacingDiffY;
        }

        public void ShowHud()
        {
            AppLog.Log(LogCat.HUD, "Show Hud");

            var goHud = GameObject.Find("Hud");
            goHud.SetActiveRecursively(true);
            IsVisible = true;
        }

        /// <summary>
        /// Shows or hides both pad graphics together; with no argument it shows them.
        /// </summary>
        public void SetPadVisible(bool value = true)
        {
            TexturePadThumb.enabled = value;
            TexturePadBackground.enabled = value;
        }

        public void ToggleHud()
        {
            if (IsVisible)
            {
                HideHud();
            }
            else
            {
                ShowHud();
            }
        }

        /// <summary>
        /// Places the two pad graphics from screen-fraction coordinates, or hides both when visible
        /// is false. The background graphic goes to the clamped thumbCenter. The thumb graphic goes
        /// to backgroundCenter, kept on the same y and pulled back horizontally when it would drift
        /// too far from the background.
        /// </summary>
        public void UpdatePad(bool visible, Vector2 thumbCenter, Vector2 backgroundCenter)
        {
            if (!visible)
            {
                TexturePadBackground.enabled = false;
                TexturePadThumb.enabled = false;
                return;
            }

            const float MAX_VALUE = 1;

            // Half of each texture's width as a fraction of screen width; their difference is the
            // furthest the two graphics may be apart horizontally, e.g. 200 and 80 pixels on a
            // 1000-pixel screen give 0.1 - 0.04 = 0.06.
            float maxValueBackgroundX = TexturePadBackground.texture.width * 0.5f / Screen.width;
            float maxValueThumbX = TexturePadThumb.texture.width * 0.5f / Screen.width;

            // Keeps y between half the thumb height and 1 minus that, so the thumb stays fully on
            // screen; a 64-pixel thumb on a 640-pixel-high screen limits y to 0.05 through 0.95.
            float maxValueY = m_padThumbSize.y * 0.5f;
            float minValueY = MAX_VALUE - (m_padThumbSize.y * 0.5f);

            if (thumbCenter.y < maxValueY)
            {
                thumbCenter.y = maxValueY;
            }
            else if (thumbCenter.y > minValueY)
            {
                thumbCenter.y = minValueY;
            }

            backgroundTransform.position = new Vector3(thumbCenter.x, thumbCenter.y, 0);
            TexturePadBackground.enabled = visible;

            Vector2 posDiff = thumbCenter - backgroundCenter;

            // When the horizontal gap exceeds the limit, both x values become thumbCenter.x moved
            // back toward the background by the limit. For example, thumb x 0.5, background x 0.3
            // and limit 0.06 place the thumb graphic at 0.44.
            if (MathUtil.Abs(posDiff.x) > maxValueBackgroundX - maxValueThumbX)
            {
                backgroundCenter.x = thumbCenter.x = (thumbCenter.x) + (posDiff.x > 0 ? -(maxValueBackgroundX - maxValueThumbX) : maxValueBackgroundX - maxValueThumbX);
            }

            backgroundCenter.y = thumbCenter.y;

            thumbTransform.position = new Vector3(backgroundCenter.x, backgroundCenter.y, 0);
            TexturePadThumb.enabled = visible;
        }

        /// <summary>
        /// Computes the screen ratios and resizes each HUD texture's pixelInset from its texture
        /// size. Insets starting at minus width and height place a graphic left of and below its
        /// anchor point. The online logo is centred horizontally above its point, and restart and
        /// replay extend right and down. A 100 by 50 texture at ratio 2 becomes 200 by 100 with an
        /// inset of (-200, -100).
        /// </summary>
        public void UpdateScale()
        {
            const int baseScreenWidth = 960;
            const int baseScreenHeight = 640;

            m_ratioX = (Screen.width / (float)baseScreenWidth);
            m_ratioY = (Screen.height / (float)baseScreenHeight);

            if (this.PlayerTexture != null)
            {
                float width = PlayerTexture.texture.width * m_ratioX;
                float height = PlayerTexture.texture.height * m_ratioY;
                PlayerTexture.pixelInset = new Rect(-width, -height, width, height);
            }

            if (this.SpeedTexture != null)
            {
                float width = SpeedTexture.texture.width * m_ratioX;
                float height = SpeedTexture.texture.height * m_ratioY;
                SpeedTexture.pixelInset = new Rect(-width, -height, width, height);
            }

            // Online logo
            if (this.OnlineTimeTexture != null)
            {
                float width = OnlineTimeTexture.texture.width * m_ratioX;
                float height = OnlineTimeTexture.texture.height * m_ratioY;
                this.OnlineTimeTexture.pixelInset = new Rect(-width * 0.5f, 0, width, height);
            }

            // Restart
            if (this.RestartTexture != null)
            {
                float width = RestartTexture.texture.width * m_ratioX;
                float height = RestartTexture.texture.height * m_ratioY;
                RestartTexture.pixelInset = new Rect(0, -height, width, height);
            }

            // Replay
            if (this.ReplayTexture != null)
            {
                float width = ReplayTexture.texture.width * m_ratioY;
                float height = ReplayTexture.texture.height * m_ratioY;
                ReplayTexture.pixelInset = new Rect(0, -height, width, height);
            }

            if (this.ResumeTexture != null)
            {
                float width = ResumeTexture.texture.width * m_ratioX;
                float height = ResumeTexture.texture.height * m_ratioY;
                ResumeTexture.pixelInset = new Rect(-width, -height, width, height);
            }

            // Fonts follow the new ratios here only inside the editor; elsewhere that happens only
            // when ApplyFonts is called, as FindHudObjects does.
            if (Application.isEditor)
            {
                ApplyFonts();
            }
        }

        /// <summary>
        /// Finds the pad graphics, starts them hidden, caches their transforms for UpdatePad and
        /// stores the thumb size as a screen fraction; a 64-pixel thumb on 960 by 640 gives about
        /// (0.067, 0.1).
        /// </summary>
        private void InitControlPad()
        {
            TexturePadBackground = GameObject.Find("InputPadBackground").GetComponent<GUITexture>();
            TexturePadThumb = GameObject.Find("InputPadThumb").GetComponent<GUITexture>();

            this.TexturePadBackground.enabled = false;
            this.TexturePadThumb.enabled = false;

            backgroundTransform = TexturePadBackground.transform;
            thumbTransform = TexturePadThumb.transform;

            m_padThumbSize = new Vector2((float)TexturePadThumb.texture.width / Screen.width, (float)TexturePadThumb.texture.height / Screen.height);
        }

        /// <summary>
        /// Only the player panel texture is swapped; the call does nothing when that texture has
        /// not been found.
        /// </summary>
        private void SetTexture(Texture2D tex)
        {
            if (PlayerTexture != null)
            {
                PlayerTexture.texture = tex;
            }
        }
    }
}
