using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Plays the Unity player's part, and no more: dotnet run --project example -- SCENE [field=text | button]...
/// It opens the scene's script component, then types each field=text into that InputField and presses each other
/// word as a button, by calling that public method. A scene that a script loads is opened the same way and takes
/// the arguments that follow; a scene with no script class ends the run.
/// </summary>
public static class Player {

    public static void Main(string[] args)
    {
        Run(args);
    }

    // Returns the component of the scene that the run ends in, or null for a scene with no script class.
    public static MonoBehaviour Run(params string[] args)
    {
        string scene = args[0];
        MonoBehaviour component = null;
        for (int next = 1; ; )
        {
            int loaded = SceneManager.loadedScenes.Count;
            if (scene != null)
            {
                component = Open(scene);
                if (component == null)
                {
                    return null;
                }
            }
            else if (next < args.Length)
            {
                Act(component, args[next++]);
            }
            else
            {
                return component;
            }
            scene = SceneManager.loadedScenes.Count > loaded ? SceneManager.loadedScenes[^1] : null;
        }
    }

    // Creates the script class named like the last part of the scene's path, gives it its InputFields and
    // calls its Start.
    static MonoBehaviour Open(string scene)
    {
        Type type = typeof(License).Assembly.GetType(scene.Substring(scene.LastIndexOf('/') + 1));
        if (type == null)
        {
            return null;
        }
        MonoBehaviour component = (MonoBehaviour)Activator.CreateInstance(type);
        foreach (FieldInfo field in type.GetFields())
        {
            if (field.FieldType == typeof(InputField))
            {
                field.SetValue(component, new InputField());
            }
        }
        type.GetMethod("Start", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(component, null);
        return component;
    }

    static void Act(MonoBehaviour component, string arg)
    {
        int equals = arg.IndexOf('=');
        if (equals > 0)
        {
            InputField field = (InputField)component.GetType().GetField(arg.Substring(0, equals)).GetValue(component);
            field.text = arg.Substring(equals + 1);
        }
        else
        {
            MethodInfo button = component.GetType().GetMethod(arg) ?? throw new ArgumentException("No button " + arg + " on " + component.GetType().Name);
            button.Invoke(component, null);
        }
    }
}
