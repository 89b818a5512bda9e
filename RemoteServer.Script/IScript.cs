namespace RemoteServer.Script
{
    /// <summary>
    /// What a user script runs actions through; ScriptManager compiles scripts against this assembly.
    /// </summary>
    public interface IScript
    {
        object Run(string name, string target, params object[] extras);
    }
}
