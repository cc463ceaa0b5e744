// Stand-in for the Unity engine's uGUI (UnityEngine.UI) and its events: components keep their values and events call their listeners; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine.Events
{
	/// <summary>
	/// Listeners run over a copy of their list, so one added during Invoke waits for the next call.
	/// </summary>
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	public class UnityEvent
	{
		readonly List<UnityAction> mListeners = new List<UnityAction>();

		public void AddListener(UnityAction call)
		{
			mListeners.Add(call);
		}

		public void Invoke()
		{
			foreach (UnityAction call in mListeners.ToArray())
			{
				call();
			}
		}
	}

	public class UnityEvent<T0>
	{
		readonly List<UnityAction<T0>> mListeners = new List<UnityAction<T0>>();

		public void AddListener(UnityAction<T0> call)
		{
			mListeners.Add(call);
		}

		public void Invoke(T0 arg0)
		{
			foreach (UnityAction<T0> call in mListeners.ToArray())
			{
				call(arg0);
			}
		}
	}
}

namespace UnityEngine
{
	public class RectTransform : Transform
	{
		/// <summary>
		/// A plain field here: setting it does not move the transform, unlike Unity.
		/// </summary>
		public Vector2 anchoredPosition;
	}
}

namespace UnityEngine.UI
{
	public class Graphic : MonoBehaviour
	{
		public Color color = Color.white;
	}

	public class Text : Graphic
	{
		public string text = string.Empty;
	}

	public class Image : Graphic
	{
	}

	public class RawImage : Graphic
	{
		public Texture texture;
	}

	public class Button : MonoBehaviour
	{
		public class ButtonClickedEvent : Events.UnityEvent
		{
		}

		public ButtonClickedEvent onClick = new ButtonClickedEvent();
	}

	public class Toggle : MonoBehaviour
	{
		public class ToggleEvent : Events.UnityEvent<bool>
		{
		}

		bool mIsOn;

		public ToggleEvent onValueChanged = new ToggleEvent();

		public bool isOn
		{
			get { return mIsOn; }
			set
			{
				if (mIsOn != value)
				{
					mIsOn = value;
					onValueChanged.Invoke(value);
				}
			}
		}
	}

	public class LayoutElement : MonoBehaviour
	{
	}
}
