// Stand-in for the Unity Serializer plug-in: the field attributes that mark what a saved level keeps, and the
// flag that is set while a saved level is being restored.
using System;
using UnityEngine;

[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
public class DoNotSerialize : Attribute { }

[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
public class SerializeThis : Attribute { }

public static class LevelSerializer
{
	// The host sets it while it builds the restored level.
	public static bool IsDeserializing;

	// Ends a restore: clears the flag and sends OnDeserialized to every live object.
	public static void EndRestore()
	{
		IsDeserializing = false;
		foreach (GameObject go in Engine.objects.ToArray())
			if (!go.destroyed) Engine.SendToObject(go, "OnDeserialized");
	}
}
