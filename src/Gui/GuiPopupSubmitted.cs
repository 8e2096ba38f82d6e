/*
 * Shows the submitted user's name, age and state along with their achievement levels, and calls
 * the web service once while it is being built. Next plays a sound and starts the closing
 * transition, and OnLastFrame drops the popup.
 */
using System;
using pumpkin.display;
using Gui.controls;

namespace Gui {
	class GuiPopupSubmitted : GuiScreen
	{		
		public GuiPopupSubmitted(string nameClip, int x = 0, int y = 0)
			: base(nameClip)
		{			
			AddControl("text", "mcTextTitle", "", "STR_SUBMIT_TITLE");
			AddControl("text", "mcTextAchievement", "", "STR_SUBMIT_ACHIEVEMENT");
			AddControl("text", "mcTextUserInfo", "", "STR_EMPTY");
			AddControl("text", "mcLblAchieve1", "", "STR_SUBMIT_ACHIEVE_1");
			AddControl("text", "mcLblAchieve2", "", "STR_SUBMIT_ACHIEVE_2");
			AddControl("text", "mcLblAchieve3", "", "STR_SUBMIT_ACHIEVE_3");
			AddControl("text", "mcLblAchieve4", "", "STR_SUBMIT_ACHIEVE_4");
			AddControl("text", "mcLblAchieve5", "", "STR_SUBMIT_ACHIEVE_5");
			AddControl("button", "btnNext", "", "");

			string userInfo = GuiManager.instance.GetText("STR_SUBMIT_USERINFO");
			// Each placeholder in the localized template is replaced by the matching stored user
			// value.
			userInfo = userInfo.Replace("<name>", Game.GameDemo.wsUserName);
			userInfo = userInfo.Replace("<age>", Game.GameDemo.wsUserAge);
			userInfo = userInfo.Replace("<state>", Game.GameDemo.wsUserState);
			GetControl<GuiText>("mcTextUserInfo").SetText("STR_EMPTY", userInfo);

			int achievementState;
			// wsAchievements holds one digit per achievement. Character i-1 drives clips
			// mcAchieve{i}_1 to _3 and turns on as many of them as its value, so a '2' turns _1
			// and _2 on and leaves _3 off. Any character that is not a digit makes int.Parse
			// throw.
			for( int i = Game.GameDemo.wsAchievements.Length; i > 0; --i )
			{
				achievementState = int.Parse(Game.GameDemo.wsAchievements.Substring(i-1, 1));
				GetChild<MovieClip>("mcAchieve" + i + "_1").gotoAndStop(achievementState >= 1? "on" : "off");
				GetChild<MovieClip>("mcAchieve" + i + "_2").gotoAndStop(achievementState >= 2? "on" : "off");
				GetChild<MovieClip>("mcAchieve" + i + "_3").gotoAndStop(achievementState >= 3? "on" : "off");
			}

			// submit to Web Services
			GuiManager.instance.CallToWebService();
		}
		
		protected override void OnOverControl(GuiControl control)
		{
			Game.AudioManager.instance.PlaySound("snd_lru_interface_over");
		}

		protected override void OnClickControl(GuiControl control)
		{
			base.OnClickControl(control);

			switch( control.name )
			{
			case "btnNext":
				Game.AudioManager.instance.PlaySound("snd_lru_interface_next");
				SetState(ST_TRANSITION_END);
				break;
			}
		}
		
		protected override void OnLastFrame()
		{
			screenParent.DropPopup();
		}
	}
}
