/*
 * Nests CreateFolderConfigurationToken, a file-connector command with no members of its own.
 */
using AlreBex.Service.Communications;

namespace AlreBex.Service.Handlers.FolderConfiguration
{
    public interface IAlreBexFileConnectorFile
    {
        public record CreateFolderConfigurationToken : FileConnectorCommand { };
    }
}
