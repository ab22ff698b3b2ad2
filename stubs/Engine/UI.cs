// Stand-in for Unity's uGUI (UnityEngine.UI) and EventSystems. Components keep their state; the
// button and field bindings a Unity scene would hold come from the scene file and are fired by the
// host (see StandIn.Player).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Text : Behaviour
	{
		public string text = "";
		public Color color = Color.white;
	}

	public class Image : Behaviour
	{
		public Color color = Color.white;
		public Sprite sprite;
	}

	public class Selectable : Behaviour
	{
		public bool interactable = true;
	}

	public class Button : Selectable
	{
		internal UIEvent onClick = new UIEvent();
	}

	public class Toggle : Selectable
	{
		public bool isOn;
		internal UIEvent onValueChanged = new UIEvent();
	}

	public class Slider : Selectable
	{
		public float minValue;
		public float maxValue = 1f;
		float current;
		internal UIEvent onValueChanged = new UIEvent();

		public float value
		{
			get { return current; }
			set
			{
				float v = Mathf.Clamp(value, minValue, maxValue);
				if (v == current) return;
				current = v;
				onValueChanged.Invoke(v);
			}
		}
	}

	public class InputField : Selectable
	{
		public string text = "";
		internal UIEvent onValueChanged = new UIEvent();
	}

	public class ScrollRect : Behaviour
	{
		float vertical = 1f;
		public Vector2 velocity;
		internal UIEvent onValueChanged = new UIEvent();

		public float verticalNormalizedPosition
		{
			get { return vertical; }
			set
			{
				if (value == vertical) return;
				vertical = value;
				onValueChanged.Invoke(new Vector2(0f, value));
			}
		}
	}
}

namespace UnityEngine.EventSystems
{
	public class EventSystem : Behaviour
	{
		internal static bool pointerOverUI;

		public static EventSystem current
		{
			get
			{
				GameObject go = Runtime.objects.FirstOrDefault(o => !o.destroyed && o.activeInHierarchy && o.GetComponent<EventSystem>() != null);
				return go == null ? null : go.GetComponent<EventSystem>();
			}
		}

		// True while a press is on a UI element.
		public bool IsPointerOverGameObject() { return pointerOverUI; }
		public bool IsPointerOverGameObject(int pointerId) { return pointerOverUI; }
	}

	public class PointerEventData
	{
		public PointerEventData(EventSystem eventSystem) { }
	}

	public interface IEndDragHandler { void OnEndDrag(PointerEventData eventData); }
	public interface IInitializePotentialDragHandler { void OnInitializePotentialDrag(PointerEventData eventData); }
	public interface IBeginDragHandler { void OnBeginDrag(PointerEventData eventData); }

	// Press and release bindings of a UI element, as Unity's EventTrigger holds them.
	public class EventTrigger : Behaviour
	{
		internal UIEvent pointerDown = new UIEvent();
		internal UIEvent pointerUp = new UIEvent();
	}
}

namespace UnityEngine
{
	// One persistent call of a scene binding: a method of a script, with a fixed argument or the
	// event's own value.
	internal class Binding
	{
		internal GameObject owner;
		internal string typeName, method;
		internal object argument;
		internal bool hasArgument;

		internal void Invoke(object eventValue)
		{
			Type type = SceneFile.FindType(typeName);
			Component target = owner.GetComponent(type)
				?? Runtime.objects.Where(o => !o.destroyed).Select(o => o.GetComponent(type)).FirstOrDefault(c => c != null);
			if (target == null)
			{
				Debug.LogWarning("No " + typeName + " in the scene for " + method);
				return;
			}
			object arg = hasArgument ? argument : eventValue;
			MethodInfo m = Runtime.FindMethod(type, method, arg == null ? 0 : 1);
			if (m == null)
			{
				Debug.LogWarning("No method " + typeName + "." + method);
				return;
			}
			object[] args = null;
			if (m.GetParameters().Length == 1)
			{
				Type p = m.GetParameters()[0].ParameterType;
				args = new[] { p.IsInstanceOfType(arg) ? arg : Convert.ChangeType(arg, p) };
			}
			Runtime.Call(target, m, args);
		}
	}

	internal class UIEvent
	{
		internal readonly List<Binding> bindings = new List<Binding>();

		internal void Invoke(object value)
		{
			foreach (Binding b in bindings.ToArray()) b.Invoke(value);
		}
	}
}
