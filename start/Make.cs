// What the engine's editor would give a scene: objects, UI parts and blank art, made in code.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public static class Make
{
	public static GameObject Obj(string name, Transform parent = null, bool active = true)
	{
		GameObject go = new GameObject(name);
		if (parent != null)
			go.transform.SetParent(parent, false);
		if (!active)
			go.SetActive(false);
		return go;
	}

	public static T Obj<T>(string name, Transform parent = null, bool active = true) where T : Component
	{
		return Obj(name, parent, active).AddComponent<T>();
	}

	// a prefab: an asset the scripts clone, never itself in the scene
	public static GameObject Prefab(string name)
	{
		GameObject go = new GameObject(name);
		EngineLoop.MakeAsset(go);
		return go;
	}

	public static Text Text(string name, Transform parent, string value = "")
	{
		Text text = Obj<Text>(name, parent);
		text.text = value;
		return text;
	}

	public static Image Image(string name, Transform parent)
	{
		Image image = Obj<Image>(name, parent);
		image.sprite = Sprite(name);
		return image;
	}

	// a button with its background image and, when labelled, a caption Text
	public static Button Button(string name, Transform parent, string label = null, bool active = true)
	{
		GameObject go = Obj(name, parent, active);
		Button button = go.AddComponent<Button>();
		button.image = go.AddComponent<Image>();
		if (label != null)
			Text("Text", go.transform, label);
		return button;
	}

	public static InputField Input(string name, Transform parent)
	{
		InputField field = Obj<InputField>(name, parent);
		field.textComponent = Text("Text", field.transform);
		return field;
	}

	public static Sprite Sprite(string name)
	{
		return new Sprite { name = name };
	}

	public static Sprite[] Sprites(string name, int count)
	{
		Sprite[] sprites = new Sprite[count];
		for (int i = 0; i < count; i++)
			sprites[i] = Sprite(name + i);
		return sprites;
	}

	public static AudioClip Clip(string name, float length = 1f)
	{
		return AudioClip.Blank(name, length);
	}

	public static AudioClip[] Clips(string name, int count, float length = 1f)
	{
		AudioClip[] clips = new AudioClip[count];
		for (int i = 0; i < count; i++)
			clips[i] = Clip(name + i, length);
		return clips;
	}

	// Gives every empty serialized field of a script that holds an object, a sprite, a clip or a
	// material a child object (or a blank asset) named after the field. Prefab fields, arrays and
	// fields already set are left to the builder.
	public static T Fill<T>(T script) where T : Component
	{
		for (Type type = script.GetType(); type != null && type.Namespace == null; type = type.BaseType)
			foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				if (!field.IsPublic && field.GetCustomAttribute<SerializeField>() == null)
					continue;
				if (field.GetValue(script) as Object != null || field.Name.ToLower().Contains("prefab"))
					continue;
				Type t = field.FieldType;
				object value = null;
				if (t == typeof(GameObject))
					value = Obj(field.Name, script.transform);
				else if (t == typeof(Transform) || t == typeof(RectTransform))
					value = Obj(field.Name, script.transform).transform;
				else if (t == typeof(Button))
					value = Button(field.Name, script.transform, field.Name);
				else if (t == typeof(InputField))
					value = Input(field.Name, script.transform);
				else if (typeof(Component).IsAssignableFrom(t) && !t.IsAbstract)
					value = Obj(field.Name, script.transform).AddComponent(t);
				else if (t == typeof(Sprite))
					value = Sprite(field.Name);
				else if (t == typeof(AudioClip))
					value = Clip(field.Name);
				else if (t == typeof(Material))
					value = new Material { name = field.Name };
				if (value != null)
					field.SetValue(script, value);
			}
		return script;
	}
}
