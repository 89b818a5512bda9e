/*
 * Exposes the shared controller as a hidden remote. Activation connects it and deactivation
 * disconnects it. The connect, disconnect, learn and shoot actions are passed to it before the
 * base class also handles the action.
 */
using System;
using RemoteServer.Extensibility;

namespace Drarotec
{
    /// <summary>
    /// Drarotec AsONE Remote - Core Class
    /// </summary>
    [Remote("AsONE", "Core AsONE service.", "UnifiedIntents", null, Hidden=true)]
    public class AsONE : RemoteBase
    {
        private AsOneController asOne;

        public AsONE()
        {
            asOne = AsOneController.Instance;
        }

        public override void OnActivated()
        {
            asOne.Connect();
            
            base.OnActivated();
        }

        public override void OnDeactivated()
        {
            asOne.Disconnect();

            base.OnDeactivated();
        }
        
        public override object OnAction(string action, rExtras extras)
        {
            // Action names are matched after lowering their case. Any other name reaches only the
            // base handler.
            switch (action.ToLower())
            {
                case "connect":
                    asOne.Connect();
                    break;
                case "disconnect":
                    asOne.Disconnect();
                    break;
                case "learn":
                    asOne.Learn();
                    break;
                case "shoot":
                    asOne.Shoot(extras.GetStr("Code", ""));
                    break;
            }

            return base.OnAction(action, extras);
        }
    }
}
