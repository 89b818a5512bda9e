/*
 * Keeps named values in a global table and a stack of local scopes, with names folded to lower
 * case. Push opens a scope, and Pop closes the newest one, doing nothing when none is open. Set
 * updates a name where it already lives, checking the newest scope first and then the globals.
 * Otherwise it creates the name in the newest scope, or in the globals when no scope is open. Peek
 * returns a fresh merged copy of the newest scope over the globals; older scopes are not visible.
 */
using System;
using System.Collections.Generic;

namespace RemoteServer
{
    class Variables
    {
        private Dictionary<string, object> globals;
        private Stack<Dictionary<string, object>> locals;

        public Variables()
        {
            this.globals = new Dictionary<string, object>();
            this.locals = new Stack<Dictionary<string, object>>();
        }

        public void Push()
        {
            this.locals.Push(new Dictionary<string, object>());
        }

        public void Pop()
        {
            if (this.locals.Count > 0)
            {
                this.locals.Pop();
            }
        }

        public Dictionary<string, object> Peek()
        {
            var values = new Dictionary<string, object>();

            if (this.locals.Count > 0)
            {
                foreach (var kvp in this.locals.Peek())
                {
                    values.Add(kvp.Key, kvp.Value);
                }
            }

            foreach (var kvp in this.globals)
            {
                if (!values.ContainsKey(kvp.Key))
                {
                    values.Add(kvp.Key, kvp.Value);
                }
            }

            return values;
        }

        public void Set(string name, object value)
        {
            // A null name throws here.
            name = name.ToLower();

            if (this.locals.Count > 0)
            {
                if (this.locals.Peek().ContainsKey(name))
                {
                    // For example, with global x = 1 and one scope open, Set("X", 2) changes the
                    // global x, while Set("y", 3) creates y in the scope, which is gone again
                    // after Pop.
                    this.Local(name, value);
                }
                else if (this.globals.ContainsKey(name))
                {
                    this.Global(name, value);
                }
                else
                {
                    this.Local(name, value);
                }
            }
            else
            {
                this.Global(name, value);
            }
        }

        public void Local(string name, object value)
        {
            // With no scope open, the value is dropped.
            if (this.locals.Count > 0)
            {
                this.SetOrAdd(this.locals.Peek(), name, value);
            }
        }

        public void Global(string name, object value)
        {
            this.SetOrAdd(this.globals, name, value);
        }

        private void SetOrAdd(Dictionary<string, object> dic, string name, object value)
        {
            // Lowered again so that direct Local and Global calls match the keys Set uses.
            name = name.ToLower();
            if (!dic.ContainsKey(name))
            {
                dic.Add(name, value);
            }
            else
            {
                dic[name] = value;
            }
        }
    }
}
