/*
 * Places one cell of a Grid. Its x comes from the previous item in the row plus the grid's
 * horizontal gap, its y from the row, and its size from its own width and height values. Percent
 * widths are shrunk to fit when pixel widths and gaps leave less room than the percents ask for.
 * Any parent that is not a GridRow inside a Grid is logged, and the item is left unplaced.
 */
using System.Xml;
using Magic.Gui.Unity.Reader;
using UnityEngine;
using b;

namespace Magic.Gui.Unity.Controls
{
	public class GridItem : Control
	{
		public string HorizontalAlign;
        /// <summary>
        /// Set by GridRow.AddChild to the item added before it in the same row, or null for the
        /// first item; a copy starts unlinked.
        /// </summary>
        public GridItem PreviousItem;
		public string VerticalAlign;
		
		private GridItem(XmlNode node) : base (node)
		{
		    GuiReader.TryGetString(node, "horizontalAlign", out HorizontalAlign, "left");
			GuiReader.TryGetString(node, "verticalAlign", out VerticalAlign, "top");
		}
		public GridItem(GridItem orig) : base (orig)
		{
		    PreviousItem = null;
		}

        protected override void Layout(float width, float height)
        {
            var row = parent as GridRow;
            if (row == null)
            {
                AppLog.Warning(LogCat.GUI, "GridItem needs a GridRow as parent ('" + id + "')");
                return;
            }
            var grid = row.parent as Grid;
            if (grid == null)
            {
                AppLog.Warning(LogCat.GUI, "GridItem: failed to get according Grid ('" + id + "')");
                return;
            }
            // Uses the previous item's rect from the current pass, so items must be laid out in
            // order; the first item starts at the row's left edge.
            rect.x = PreviousItem != null ? PreviousItem.rect.x + PreviousItem.rect.width + grid.HorizontalGap : row.rect.x;
            rect.y = row.rect.y;
	    

            if (widthPercent.HasValue && heightPercent.HasValue)
            {
                // GridRow.AddChild forces fixedHeight with 100, so in practice this gives the full
                // row height.
                rect.height = !fixedHeight ? heightPercent.Value : row.rect.height * heightPercent.Value / 100;
                
                // Example: row width 500, three items, gap 10, one item 100 px and two items at
                // 50%. FixedWidthTotal is 100 + 2*10 = 120, so remainingWidth is 380 and
                // variableWidth is 480. Because 480*100/100 > 380, each percent item gets
                // 50*380/100 = 190 and the row sums to exactly 500.
                if (fixedWidth)
                {
                    var remainingWidth = row.rect.width - grid.FixedWidthTotal;
	            
                    var variableWidth = row.rect.width - (row.controls.Count - 1)*grid.HorizontalGap;
                    rect.width = variableWidth*grid.PercentWidthTotal/100 > remainingWidth
                                     ? widthPercent.Value*remainingWidth/grid.PercentWidthTotal
                                     : variableWidth*widthPercent.Value/100;
                }
                else
                    rect.width = widthPercent.Value;
            }
            else
	    {
	        AppLog.Warning(LogCat.GUI, "GridRow: width and height attributes have to be set for '" + id + "'");
	    }
        }

        public override string ToString()
        {
            return base.ToString() + " hAlign " + HorizontalAlign + " vAlign " + VerticalAlign;
        }
	
		public static Control Create(XmlNode node)
		{
			return node == null || node.Name != "mx:GridItem" ? null : new GridItem(node);
		}
	}
}
