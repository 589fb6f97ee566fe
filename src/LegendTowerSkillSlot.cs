/*
 * Shows one legend skill in a slot. Assigning a positive id looks the skill up in the config table
 * and fills in its name, level, benefit text and image. Any other value blanks the labels, hides
 * the info container and removes the texture.
 */
using UnityEngine;

public class LegendTowerSkillSlot : MonoBehaviour
{
	[System.Serializable]
	protected class Panel 
	{
		public Texture TT_empty;
		public Transform InfoContainer;
		public UITexture skillTexture;
		public UILabel skillName;
		public UILabel skillLevel;
		public UILabel skillBenefit;
	}

	private int _skillId = 0;
	public int skillId
	{
		get
		{
			return _skillId;
		}

		set
		{
			if (value>0)
			{
				_skillId = value;
				LegendSkillInfo info = ConfigManager.inst.DB_LegendSkill.GetSkillInfo(_skillId);
				panel.skillName.text = info.Loc_Name;
				panel.skillLevel.text = I2.Loc.ScriptLocalization.Get("id_lv", true) + info.Level;
				panel.skillBenefit.text = global::Utils.GetSkillValueDesc(info);
				panel.InfoContainer.gameObject.SetActive(true);
				BuilderFactory.Instance.HandyBuild(panel.skillTexture,info.Image,null);
			}
			else
			{
				panel.skillName.text = string.Empty;
				panel.skillLevel.text = string.Empty;
				panel.skillBenefit.text = string.Empty;
				panel.InfoContainer.gameObject.SetActive(false);
				panel.skillTexture.mainTexture = null;
			}
		}
	}

	/// <summary>
	/// Groups the inspector-assigned widgets that the skillId setter writes to, so it must be wired
	/// before skillId is assigned.
	/// </summary>
	[SerializeField]
	Panel panel;
}
