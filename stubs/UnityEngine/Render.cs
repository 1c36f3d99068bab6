// Stands in for Unity's rendering, animation and UI: materials and renderers hold what the scripts set, an Animator
// plays a state whose clip events, added by the scene, call a method by name on its object, and UI Text and Image
// hold their text, colour and fill (0 to 1).
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Material : Object
	{
		public Material(string name)
		{
			this.name = name;
		}
	}

	public class Renderer : Component
	{
		public Material material;
	}

	public struct Color
	{
		public float r, g, b, a;

		public Color(float r, float g, float b, float a)
		{
			this.r = r;
			this.g = g;
			this.b = b;
			this.a = a;
		}

		public static Color red => new Color(1, 0, 0, 1);
	}

	public class Animator : Component
	{
		readonly List<(string state, float time, string method)> events = new List<(string, float, string)>();
		string state;
		float time;

		public void AddEvent(string state, float time, string method)
		{
			events.Add((state, time, method));
		}

		public void Play(string stateName, int layer, float normalizedTime)
		{
			state = stateName;
			time = normalizedTime * events.Where(e => e.state == state).Select(e => e.time).DefaultIfEmpty(0).Max();
		}

		internal void Advance()
		{
			float from = time;
			time += Time.deltaTime;
			foreach (var clipEvent in events.Where(e => e.state == state && e.time >= from && e.time < time).ToArray())
				gameObject.SendMessage(clipEvent.method);
		}
	}
}

namespace UnityEngine.UI
{
	public class Text : Component
	{
		public string text = "";
		public Color color = new Color(1, 1, 1, 1);
	}

	public class Image : Component
	{
		float fill = 1;
		public float fillAmount { get => fill; set => fill = System.Math.Clamp(value, 0, 1); }
	}
}
