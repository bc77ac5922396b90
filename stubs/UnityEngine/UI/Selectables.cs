// Stand-in for the engine's UI controls (UnityEngine.UI), written for this project: state and events as the scripts and the start drive them.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Selectable : UIBehaviour
	{
		public bool interactable = true;
		public Image image;
	}

	public class Button : Selectable
	{
		[Serializable]
		public class ButtonClickedEvent : UnityEvent
		{
		}

		public ButtonClickedEvent onClick = new ButtonClickedEvent();
	}

	public class Toggle : Selectable
	{
		[Serializable]
		public class ToggleEvent : UnityEvent<bool>
		{
		}

		[SerializeField] private bool m_IsOn;
		public ToggleEvent onValueChanged = new ToggleEvent();

		public bool isOn
		{
			get { return m_IsOn; }
			set
			{
				if (m_IsOn == value)
				{
					return;
				}
				m_IsOn = value;
				onValueChanged.Invoke(value);
			}
		}
	}

	public class Slider : Selectable
	{
		[Serializable]
		public class SliderEvent : UnityEvent<float>
		{
		}

		public float minValue = 0f;
		public float maxValue = 1f;
		[SerializeField] private float m_Value;
		public SliderEvent onValueChanged = new SliderEvent();

		public float value
		{
			get { return m_Value; }
			set
			{
				float v = Mathf.Clamp(value, minValue, maxValue);
				if (m_Value == v)
				{
					return;
				}
				m_Value = v;
				onValueChanged.Invoke(v);
			}
		}
	}

	public class InputField : Selectable
	{
		[Serializable]
		public class SubmitEvent : UnityEvent<string>
		{
		}

		public Text textComponent;
		[SerializeField] private string m_Text = "";
		public SubmitEvent onEndEdit = new SubmitEvent();

		// The shown label follows the field's text, as on the device.
		public string text
		{
			get { return m_Text; }
			set
			{
				m_Text = value ?? "";
				if (textComponent != null)
				{
					textComponent.text = m_Text;
				}
			}
		}
	}

	public class Dropdown : Selectable
	{
		[Serializable]
		public class OptionData
		{
			public string text;

			public OptionData(string text)
			{
				this.text = text;
			}
		}

		[Serializable]
		public class DropdownEvent : UnityEvent<int>
		{
		}

		public Text captionText;
		public List<OptionData> options = new List<OptionData>();
		[SerializeField] private int m_Value;
		public DropdownEvent onValueChanged = new DropdownEvent();

		public int value
		{
			get { return m_Value; }
			set
			{
				int v = options.Count > 0 ? Mathf.Clamp(value, 0, options.Count - 1) : 0;
				if (m_Value == v)
				{
					return;
				}
				m_Value = v;
				if (captionText != null)
				{
					captionText.text = options[v].text;
				}
				onValueChanged.Invoke(v);
			}
		}
	}
}
