/*
 * Base for tasks: subclasses override DoTask and keep their retryable step in currentTask.
 */
using System;

namespace JalvaNor.Penguin.Source.Tasks
{
	public class TaskBase
	{
		protected Action currentTask;
		
		public virtual void DoTask()
		{
			
		}
	}
}
