/*
 * Pages through localized help. The page count is found once by probing "<topic id>.Page0",
 * ".Page1" and so on until a lookup comes back empty. The next and previous buttons move within
 * that range.
 */
using Magic;
using Magic.Gui.Unity;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using Magic.Game;
using UnityEngine;
using b;
using Client.Screens;

namespace SkiRacing
{
	public class HelpPagesState : HelpMenu
	{
		public Button ButtonNextPage;

		public Button ButtonPrevPage;

		public Label LabelTopic;

		public Text TextHelp;

		private int currentPage;

		private int pageCount;

		public override void OnEnable2()
		{
			base.OnEnable2();
			ButtonNextPage.OnClick = OnPageButtonClicked;
			ButtonPrevPage.OnClick = OnPageButtonClicked;
			// The count is cached, so later openings skip the probe; each opening returns to the
			// first page.
			if (pageCount == 0)
			{
				bool done = false;
				int page = 0;
				while (!done)
				{
					string topic = Localization.Get(LabelTopic.GetI18NId() + ".Page" + page++, string.Empty);
					if (string.IsNullOrEmpty(topic))
					{
						break;
					}
					pageCount++;
				}
			}
			if (pageCount > 0)
			{
				currentPage = 0;
				ShowPage();
			}
		}

		private void OnPageButtonClicked(Button sender)
		{
			currentPage += ((!(sender == ButtonNextPage)) ? (-1) : 1);
			// Clamped to the page range: with 3 pages, next on page 2 stays on 2, and previous on
			// page 0 stays on 0.
			currentPage = ((currentPage < pageCount) ? currentPage : (pageCount - 1));
			currentPage = ((currentPage >= 0) ? currentPage : 0);
			ShowPage();
		}

		private void ShowPage()
		{
			LabelTopic.SetText(Localization.Get(LabelTopic.GetI18NId() + ".Page" + currentPage));
			TextHelp.SetText(Localization.Get(TextHelp.GetI18NId() + ".Page" + currentPage));
			ButtonPrevPage.IsActive = currentPage - 1 >= 0;
			ButtonNextPage.IsActive = currentPage + 1 < pageCount;
		}
	}
}
