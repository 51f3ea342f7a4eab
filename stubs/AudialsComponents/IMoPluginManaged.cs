// Stand-in for the host program's storage plugins (cloud and network storages); none is installed here.
using System.Threading.Tasks;

namespace AudialsComponents
{
    public interface IMoPluginManaged
    {
        string PluginName { get; }

        /// <summary>True for plugins that store on this computer.</summary>
        bool IsLocal { get; }

        bool HasLogin { get; }

        bool HasLoginDialog { get; }

        /// <summary>Plugin settings kept with the device.</summary>
        string ExtraSettings { get; }

        /// <summary>The plugin's root folder; null when it cannot be reached.</summary>
        string GetRootDirectory();

        Task<PluginCheckResults> CheckCredentialsAsync(string username, string password);

        void OpenCustomConfigDialog();
    }
}
