// Stand-in for Firebase's task extensions (Firebase.Extensions): continuations that run on the main
// thread, which here is the engine stand-in's frame loop.
using System;
using System.Threading.Tasks;
using UnityEngine;

namespace Firebase.Extensions
{
    public static class TaskExtension
    {
        public static Task ContinueWithOnMainThread(this Task task, Action<Task> continuation) =>
            task.ContinueWith(continuation, Engine.MainThreadScheduler);

        public static Task ContinueWithOnMainThread<T>(this Task<T> task, Action<Task<T>> continuation) =>
            task.ContinueWith(continuation, Engine.MainThreadScheduler);
    }
}
