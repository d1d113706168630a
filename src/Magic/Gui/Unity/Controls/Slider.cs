/*
 * Horizontal or vertical slider, built from an "mx:HSlider" or "mx:VSlider" element. The skins
 * read from the XML replace the default thumb and track backgrounds, and their sizes set the thumb
 * size and the track size. Layout gives a horizontal slider the thumb's height and centres it in
 * its slot. When the control is not pixel based, Layout also scales the thumb and track sizes by
 * the control's share of its parent. Draw runs the Unity slider, stores the value it returns, and
 * calls ValueChanged directly when that value changed.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Magic.Gui.Unity.Reader;
using UnityEngine;
using b;

namespace Magic.Gui.Unity.Controls
{
    public class Slider : Control
    {
        public Action<Slider> ValueChanged;
        public float Maximum;
        public float Minimum;
        public float Value;
        private GUIStyle styleTrack;
        private GUIStyle styleThumb;
        private Vector2 thumbSize;
        /// <summary>
        /// -1 means no track skin was loaded; both parts are set together in the constructor.
        /// </summary>
        private Vector2 sliderSize = new Vector2(-1, -1);

        public Slider(Slider orig) : base(orig)
        {
        }
        protected Slider(XmlNode node) : base(node)
        {
            var parameters = new Dictionary<string, string>();
            
            this.IsHorizontal = node.Name == "mx:HSlider";
            
            GuiReader.TryGetFloat(node, "minimum", out Minimum, 0);
            GuiReader.TryGetFloat(node, "maximum", out Maximum, 10);
            // Read after Minimum, so a missing value starts at the minimum that was just read.
            GuiReader.TryGetFloat(node, "value", out Value, Minimum);
            GuiReader.TryGetString(node, "thumbUpSkin", out string thumbUp, string.Empty);
            GuiReader.TryGetString(node, "thumbOverSkin", out string thumbOver, string.Empty);
            GuiReader.TryGetString(node, "thumbDownSkin", out string thumbDown, string.Empty);
            GuiReader.TryGetString(node, "trackSkin", out string track, string.Empty);
            
            styleTrack = GuiHelper.GetStyle(!IsHorizontal ? "verticalslider" : "horizontalslider");
            styleThumb = GuiHelper.GetStyle(!IsHorizontal ? "verticalsliderthumb" : "horizontalsliderthumb");
            // Returning here also skips SetDefaultSize; Draw checks both styles and draws nothing
            // when either is null.
            if (styleTrack == null || styleThumb == null)
            {
                AppLog.Warning(LogCat.GUI, "Slider: failed to get styles");
                return;
            }
            var texThumb = GuiHelper.LoadTextureFromSource(thumbUp, parameters);
            var texThumbOver = GuiHelper.LoadTextureFromSource(thumbOver, parameters);
            var texThumbDown = GuiHelper.LoadTextureFromSource(thumbDown, parameters);
            styleThumb.normal.background = texThumb ?? styleThumb.normal.background;
            styleThumb.hover.background = texThumbOver ?? styleThumb.hover.background;
            styleThumb.active.background = texThumbDown ?? styleThumb.active.background;
            // Stays (0, 0) without a thumb skin, which turns off the thumb scaling in Layout.
            if (texThumb != null)
                this.thumbSize = new Vector2(texThumb.width, texThumb.height);
            var texSlider = GuiHelper.LoadTextureFromSource(track, parameters);
            styleTrack.normal.background = texSlider ?? styleTrack.normal.background;
            if (texSlider != null)
            {
                GuiHelper.ApplyScaleGrid(parameters, texSlider, styleTrack.border);
                // The track size is the larger of the track and thumb dimensions, so the thumb
                // always fits inside the track.
                this.sliderSize.x = Math.Max(texSlider.width, styleThumb.normal.background.width);
                this.sliderSize.y = Math.Max(texSlider.height, styleThumb.normal.background.height);
            }
            // 160x12 when horizontal and 12x160 when vertical.
            SetDefaultSize(!IsHorizontal ? 12 : 160, !IsHorizontal ? 160 : 12);
        }
        
        public bool IsHorizontal
        {
            get;
            private set;
        }
        
        protected override void Layout(float width, float height)
        {
            base.Layout(width, height);

            if (IsHorizontal && styleThumb.normal.background != null)
            {
                // Example: rect y 10 and height 40, thumb height 20, pixel based: setValue is 20,
                // y becomes 10 + 20 - 10 = 20 and height 20, centred in the original slot.
                var setValue = styleThumb.normal.background.height*(!pixelBased ? this.rect.height/parent.rect.height : 1);
                rect.y = rect.y + 0.5f*rect.height - 0.5f*setValue;
                rect.height = setValue;
            }
            
            if (!pixelBased)
            {
                // The thumb's fixed size keeps the same proportion to the texture that the
                // control's rect has to its parent's rect.
                if (this.thumbSize.x > 0 && this.thumbSize.y != -1)
                {
                    styleThumb.fixedWidth = thumbSize.x*this.rect.width/parent.rect.width;
                    styleThumb.fixedHeight = thumbSize.y*this.rect.height/parent.rect.height;
                }
                
                // A horizontal slider scales the track height and a vertical slider the track
                // width; a horizontal slider with no track skin falls to the else branch, where
                // sliderSize.x is also -1, so nothing changes.
                if (IsHorizontal && this.sliderSize.y != -1)
                    styleTrack.fixedHeight = this.sliderSize.y*this.rect.height/parent.rect.height;
                else if (this.sliderSize.x != -1)
                    styleTrack.fixedWidth = this.sliderSize.x*this.rect.width/parent.rect.width;
            }
        }

        public override void Draw()
        {
            base.Draw();
            if (styleTrack != null && styleThumb != null)
            {
                float value = !IsHorizontal ? GUI.VerticalSlider(rect, Value, Minimum, Maximum, styleTrack, styleThumb) : GUI.HorizontalSlider(rect, Value, Minimum, Maximum, styleTrack, styleThumb);
                // The returned value replaces Value only when it differs, so ValueChanged fires
                // once per change and not on every frame.
                if (Value != value)
                {
                    Value = value;
                    if (ValueChanged != null)
                        ValueChanged(this);
                }
                    
            }
        }
        
        public override string ToString()
        {
            return base.ToString() + (!IsHorizontal ? " vertical" : " horizontal");
        }
        
        public static Control Create(XmlNode node)
        {
            return node == null || node.Name != "mx:HSlider" && node.Name != "mx:VSlider" ? null : new Slider(node);
        }
    }
}
