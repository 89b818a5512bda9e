/*
 * Pushes a variable scope when constructed and pops it on Dispose, for use in using blocks.
 */
namespace RemoteServer
{
	using System;
	
	class VariablesContext : IDisposable
	{
		Variables vars;
		
		public VariablesContext(Variables vars)
		{
			this.vars = vars;
			this.vars.Push();	
		}
		
		public void Dispose()
		{
			this.vars.Pop();	
		}
	}
}
