// Stand-in for NGUI's EventDelegate: a serialized call of a method by name on a target MonoBehaviour (or a C# callback), as wired on buttons, tweens and inputs.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

[Serializable]
public class EventDelegate
{
	public delegate void Callback();

	[SerializeField] MonoBehaviour mTarget;
	[SerializeField] string mMethodName;
	public bool oneShot = false;
	[NonSerialized] Callback mCachedCallback;

	public EventDelegate() { }
	public EventDelegate(Callback call) { mCachedCallback = call; }
	public EventDelegate(MonoBehaviour target, string methodName) { mTarget = target; mMethodName = methodName; }

	public MonoBehaviour target { get { return mTarget; } set { mTarget = value; mCachedCallback = null; } }
	public string methodName { get { return mCachedCallback != null ? mCachedCallback.Method.Name : mMethodName; } set { mMethodName = value; mCachedCallback = null; } }
	public bool isValid { get { return mCachedCallback != null || (mTarget != null && !string.IsNullOrEmpty(mMethodName)); } }

	/// <summary>Calls the callback, or the target's method of that name (public or not, anywhere in its class chain; parameters get their default values).</summary>
	public bool Execute()
	{
		if (mCachedCallback != null)
		{
			mCachedCallback();
			return true;
		}
		if (mTarget == null || string.IsNullOrEmpty(mMethodName))
			return false;
		MethodInfo method = null;
		for (Type type = mTarget.GetType(); type != null && method == null; type = type.BaseType)
			method = Array.Find(type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly), m => m.Name == mMethodName && !m.IsGenericMethodDefinition);
		if (method == null)
		{
			Debug.LogError("Could not find method '" + mMethodName + "' on " + mTarget.GetType());
			return false;
		}
		ParameterInfo[] parameters = method.GetParameters();
		object[] args = new object[parameters.Length];
		for (int i = 0; i < args.Length; ++i)
			args[i] = parameters[i].HasDefaultValue ? parameters[i].DefaultValue : parameters[i].ParameterType.IsValueType ? Activator.CreateInstance(parameters[i].ParameterType) : null;
		try
		{
			method.Invoke(mTarget, args);
		}
		catch (TargetInvocationException ex)
		{
			Debug.LogException(ex.InnerException ?? ex);
		}
		return true;
	}

	public override string ToString()
	{
		return mCachedCallback != null ? "[delegate] " + methodName : mTarget != null ? mTarget.GetType() + "/" + mMethodName : "[none]";
	}

	public static bool Execute(EventDelegate del)
	{
		return del != null && del.Execute();
	}

	/// <summary>Runs every delegate of the list in order; one-shot delegates are removed once run. An exception is logged and the next delegate still runs.</summary>
	public static void Execute(List<EventDelegate> list)
	{
		if (list == null)
			return;
		for (int i = 0; i < list.Count; )
		{
			EventDelegate del = list[i];
			if (del != null)
			{
				try
				{
					del.Execute();
				}
				catch (Exception ex)
				{
					Debug.LogException(ex);
				}
				if (i >= list.Count)
					break;
				if (list[i] != del)
					continue;
				if (del.oneShot)
				{
					list.RemoveAt(i);
					continue;
				}
			}
			++i;
		}
	}

	public static bool IsValid(List<EventDelegate> list)
	{
		return list != null && list.Exists(del => del != null && del.isValid);
	}
}
