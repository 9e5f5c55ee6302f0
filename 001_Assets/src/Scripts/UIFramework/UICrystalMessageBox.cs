/*
 * A yes/no message box that loads its own layout, shows both buttons and sets the message text. It
 * also shows the count of the bag item with id 45, then attaches itself to the target container or
 * to the Futile stage. Its auto-scale overrides wrap the text to the background width and grow the
 * background when the text is tall.
 */
using GalriVo.Utility;
using GalriVo.Utility.Text;
using UnityEngine;

namespace GalriVo.UIFramework
{
	public class UICrystalMessageBox : UIMessageBox
	{
		public UICrystalMessageBox(string text) : base(text, ShowButton.YesNo)
		{
		}

		protected override void OnStart()
		{
			// Logs an error when the delegator is not the instance registered under its ToString
			// name; startup continues either way.
			if(m_Delegator != UIEventBinder.GetRegisteredInstanceByName(m_Delegator.ToString()))
			{
				DebugUtils.LogError("ERROR! Delegator isn't matched!!!");
			}
			// Button visibility, text and stage attachment happen only when the layout loads and
			// contains a button_group; the scaling below runs in any case.
			if (LoadFromFile("UI/MessageBox/CrystalMessageBoxLayout") == true)
			{
				UIObject buttonGroup = GetObjectByName("button_group");
				if (buttonGroup != null)
				{
					UIObject button;
					button = buttonGroup.GetObjectByName("YES");
					if (button != null)
					{
						button.MakeVisible();
					}

					button = buttonGroup.GetObjectByName("NO");
					if (button != null)
					{
						button.MakeVisible();
					}

                    UIText textObj = (GetObjectByName("text") as UIText);
					if (textObj != null)
					{
                        textObj.Text = m_ShowingString;
					}

                    UIText crystalObj = (GetObjectByPath("crystalview.text1") as UIText);
					if (crystalObj != null)
					{
                        crystalObj.Text = "0";

                        // The count stays "0" when no item with id 45 is in the bag, and the first
                        // match wins.
                        foreach (ItemData item in UserData.Instance.data.bag_data.ItemList)
                        {
                            if (item.id == 45)
                            {
                                crystalObj.Text = item.count.ToString();
                                break;
                            }
                        }
					}
					

					if (m_TargetContainer == null)
					{
						Futile.stage.AddChild(this);
					}
					else
					{
						m_TargetContainer.AddChild(this);
					}
				}
			}

			if (m_AutoScaleXAxis == true)
			{
				DialogAutoScaleXAxis();
			}

			if (m_AutoScaleYAxis == true)
			{
				DialogAutoScaleYAxis();
			}
		}

		protected override void DialogAutoScaleXAxis()
		{
            UIText textObj = (GetObjectByName("text") as UIText);
			UISliceSprite bgObj = (GetObjectByPath("bg_img") as UISliceSprite);

			if (textObj != null && bgObj != null)
			{
				// Passes the background width divided by 15 as the wrap width, so a 600-wide
				// background gives 40.
				textObj.Text = WordWrap.Wrap(textObj.Text, (int)(bgObj.SliceSprite.width / 15.0f));
			}
		}

		protected override void DialogAutoScaleYAxis()
		{
			UIText textObj = (GetObjectByName("text") as UIText);
			UISliceSprite bgObj = (GetObjectByPath("bg_img") as UISliceSprite);

			if (textObj != null && bgObj != null)
			{
				float text_height = textObj.Bound.height;
				// The box is the text height plus 250 and is resized only above 400, meaning for
				// text taller than 150. For example, text 200 high gives a 450 box, and the text
				// is placed 250 above the background's y.
				float box_height = text_height + 250.0f;
				if (box_height <= 400)
				{
					return;
				}
				bgObj.SliceScaleCheck(new UnityEngine.Vector2(bgObj.SliceSprite.width, box_height));
				textObj.y = bgObj.SliceSprite.y + text_height / 2.0f + 150.0f;
			}
		}
	}

}
