// Stand-in for the database client's task extensions (Firebase.Extensions), written for this project: a continuation runs on the frame loop's thread.
using System;
using System.Threading.Tasks;
using UnityEngine;

namespace Firebase.Extensions
{
	public static class TaskExtension
	{
		public static Task ContinueWithOnMainThread(this Task task, Action<Task> continuation)
		{
			return task.ContinueWith(continuation, EngineLoop.Scheduler);
		}

		public static Task ContinueWithOnMainThread<T>(this Task<T> task, Action<Task<T>> continuation)
		{
			return task.ContinueWith(continuation, EngineLoop.Scheduler);
		}
	}
}
