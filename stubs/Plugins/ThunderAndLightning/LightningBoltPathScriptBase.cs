// Stand-in for Digital Ruby's ThunderAndLightning LightningBoltPathScriptBase: a lightning bolt drawn along a path of GameObjects. Nothing is drawn here; the path is kept as set.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DigitalRuby.ThunderAndLightning
{
	[Serializable]
	public class ReorderableList<T>
	{
		public List<T> List = new List<T>();
	}

	[Serializable]
	public class ReorderableList_GameObject : ReorderableList<GameObject>
	{
	}

	public abstract class LightningBoltPathScriptBase : MonoBehaviour
	{
		/// <summary>The points the bolt passes through, in order.</summary>
		public ReorderableList_GameObject LightningPath = new ReorderableList_GameObject();
	}
}
