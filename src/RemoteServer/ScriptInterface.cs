namespace RemoteServer
{
    using RemoteServer.Extensibility;
    using RemoteServer.Script;

    public delegate object ScriptRunActionDelegate(rAction action);

    public class ScriptInterface : IScript
    {
        public event ScriptRunActionDelegate RunAction;

        public object Run(string name, string target, params object[] extras)
        {
            rAction action = new rAction();
            action.Name = name;
            action.Target = target;
            
            if(extras != null)
            {
                foreach(object extra in extras)
                {
                    // Only int, bool and string extras become parameters; any other type is
                    // skipped without error, and parameter order follows the extras order.
                    if(extra is int)
                        action = action.Put((int)extra);
                    else if(extra is bool)
                        action = action.Put((bool)extra);
                    else if(extra is string)
                        action = action.Put((string)extra);
                }
            }

            // With no handler attached the action is built but dropped, and the caller gets null.
            if(RunAction != null)
                return RunAction(action);

            return null;
        }
    }
}
