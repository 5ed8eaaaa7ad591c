using UnityEngine;

public partial class webQuest : MonoBehaviour {
		// finds the objects and styles the window uses; on enable also fetches the quest index if there is no quest yet
		private void Init(bool getQuests)
		{
				this.ks = (IxleniaSelect)GameObject.Find("_PlayerSelect").GetComponent(typeof(IxleniaSelect));
				this.kdw = (IxleniaDialogWindow)GameObject.Find("_PlayerSelect").GetComponent(typeof(IxleniaDialogWindow));
				this.tt = (TextureTracker)GameObject.Find("_PlayerSelect").GetComponent(typeof(TextureTracker));
				this.mo = (MouseOver3D)GameObject.Find("Player_Camera").GetComponent(typeof(MouseOver3D));

				gs = new GUIStyle();
				gs.font = mo.getFont(0);
				gs.normal.textColor = Color.white;
				gs.wordWrap = true;
				buttonGS = new GUIStyle(mo.DefaultGuiSkin.button);
				buttonGS.font = mo.getFont(0);
				buttonGS.wordWrap = true;
				boxGS = new GUIStyle(mo.getGUISkinBox());
				boxGS.font = mo.getFont(0);
				boxGS.wordWrap = true;

				if (getQuests && (questData == null || questData.Count == 0))
				{
						this.StartCoroutine(this.getIndex());
				}
		}

		// lays out the quest window for the current page: NPC text and pictures, the reply button, Back and Next
		public void calcRect()
		{
				float width = 420f;
				textRect = new Rect(18f, 32f, 384f, 160f);
				buttonRect = new Rect(18f, 0f, 384f, 40f);
				float height = textRect.y + textRect.height + 8f;
				if (questData != null && this.gameScene < questData.Count)
				{
						httpQuest.questData_s[] qp = (httpQuest.questData_s[])questData[this.gameScene];
						if (qp != null && this.gameAct < qp.Length)
						{
								if (qp[gameAct].NPC.ixleniaImage != null)
								{
										this.addAlignment(qp[gameAct].NPC.ixleniaImageAlign, qp[gameAct].NPC.ixleniaImage, ref width, ref height);
								}
								if (qp[gameAct].NPC.textImage != null)
								{
										this.addAlignment(qp[gameAct].NPC.textImageAlign, qp[gameAct].NPC.textImage, ref width, ref height);
								}
						}
				}
				if (height < textRect.y + textRect.height + 8f)
				{
						height = textRect.y + textRect.height + 8f;
				}
				buttonRect.y = height;
				prevRect = new Rect(18f, buttonRect.y + 48f, 64f, 30f);
				nextRect = new Rect(width - 82f, buttonRect.y + 48f, 64f, 30f);
				height = prevRect.y + prevRect.height + 22f;
				this.mo.setQuestRect(new Rect(Screen.width * 0.5f - width * 0.5f, Screen.height * 0.5f - height * 0.5f, width, height));
		}
}
