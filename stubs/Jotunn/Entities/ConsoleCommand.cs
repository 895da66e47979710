// Replacement for Jotunn's ConsoleCommand: a console command of the plugin, run with the words typed after its name.
namespace Jotunn.Entities
{
    public abstract partial class ConsoleCommand
    {
        public abstract string Name { get; }

        public abstract string Help { get; }

        public virtual bool IsCheat => false;

        public abstract void Run(string[] args);
    }
}
