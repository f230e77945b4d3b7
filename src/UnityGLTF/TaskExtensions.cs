/*
 * Lets a Unity coroutine wait on a Task, yielding each frame until the task completes.
 */
using System.Collections;
using System.Threading.Tasks;

namespace UnityGLTF
{
	public static class TaskExtensions
	{
		public static IEnumerator AsCoroutine(this Task task)
		{
			while(!task.IsCompleted) yield return null;
		}
	}
}
