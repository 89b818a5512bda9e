namespace RemoteServer.Custom
{
    using Microsoft.CSharp;
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using System.CodeDom.Compiler;
    using RemoteServer.Script;

    class ScriptManager
    {
        private ScriptInterface scriptInterface;
        private List<object> scripts;
        private Dictionary<string, MethodInfo> actions;

        public ScriptManager(ScriptInterface scriptInterface)
        {
            this.scriptInterface = scriptInterface;

            this.scripts = new List<object>();
            this.actions = new Dictionary<string, MethodInfo>();
        }

        public Dictionary<string, MethodInfo> Actions
        {
            get { return this.actions; }
        }

        public void Load(string script)
        {
            // The user code is pasted inside a class body, so it must contain only members; braces
            // are doubled because string.Format would treat single ones as placeholders.
            script = string.Format(@"
                using System;
                using RemoteServer.Script;
                namespace ScriptImpl
                {{
                    public class Impl : IScript
                    {{
                        public IScript Context = null;

                        {0}

                        public object Run(string name) {{ return Context.Run(name, null, null); }}
                        public object Run(string name, params object[] extras) {{ return Context.Run(name, null, extras); }}
                        public object Run(string name, string target) {{ return Context.Run(name, target, null); }}
                        public object Run(string name, string target, params object[] extras) {{ return Context.Run(name, target, extras); }}
                    }}
                }}",
                script);

            CompilerParameters parms = new CompilerParameters();
            parms.GenerateExecutable = false;
            parms.GenerateInMemory = true;
            parms.ReferencedAssemblies.Add("System.dll");
            parms.ReferencedAssemblies.Add("RemoteServer.Script.dll");

            CSharpCodeProvider cfp = new CSharpCodeProvider();
            CompilerResults r = cfp.CompileAssemblyFromSource(parms, script);
            cfp.Dispose();
            if (r.Errors.HasErrors)
            {
                throw new InvalidOperationException("Could not compile script: " + r.Errors[0]);
            }
            Assembly a = r.CompiledAssembly;

            foreach (Type t in a.GetExportedTypes())
            {
                foreach (Type i in t.GetInterfaces())
                {
                    if (i == typeof(IScript))
                    {
                        var o = Activator.CreateInstance(t);
                        // Context must be set before any script method runs, since every Run
                        // overload in the wrapper forwards through it.
                        t.GetField("Context").SetValue(o, this.scriptInterface);

                        this.scripts.Add(o);

                        // GetMethods includes public inherited methods such as ToString and
                        // GetHashCode, so those are registered as actions too.
                        foreach (var m in t.GetMethods())
                        {
                            // A repeated name (an overload, or the same name from a second Load)
                            // takes the later method.
                            if(m.Name != "Run")
                                this.actions[m.Name] = m;
                        }
                    }
                }
            }
        }
    }
}
