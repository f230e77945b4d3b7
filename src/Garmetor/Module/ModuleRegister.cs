/*
 * Keeps one lazily created list of live modules, which ModuleBase adds to in Start and removes
 * from in OnDestroy. Callers can read only how many modules are registered.
 */
using System.Collections.Generic;

namespace Garmetor.Module
{
    public class ModuleRegister
    {
        private static ModuleRegister instance;
        private List<ModuleBase> moduleBases;

        public static ModuleRegister Instance
        {
            get
            {
                // Created on first access; the list is made in SetUp before the instance is
                // returned.
                if (instance == null)
                {
                    instance = new ModuleRegister();
                    instance.SetUp();
                }
                return instance;
            }
            private set { }
        }

        private void SetUp()
        {
            moduleBases = new List<ModuleBase>();
        }

        public void RegisteModule(ModuleBase moduleBase)
        {
            // Registering the same module twice keeps a single entry, so it is counted once.
            if (!moduleBases.Contains(moduleBase))
            {
                moduleBases.Add(moduleBase);
            }
        }

        public void RemoveModule(ModuleBase moduleBase)
        {
            // Removing a module that was never registered does nothing.
            if (moduleBases.Contains(moduleBase))
            {
                moduleBases.Remove(moduleBase);
            }
        }

        public int GetModuleBaseCount()
        {
            return moduleBases.Count;
        }
    }
}
