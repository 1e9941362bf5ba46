/*
 * Runs the create_folder_configuration script for the token's directory, then sends the same token
 * back to the client through the OSS conduit.
 */
using AlreBex.Service.Communications;
using AlreBex.Service.Helpers;
using AlreBex.Service.Processes;
using static AlreBex.Service.Handlers.FolderConfiguration.IAlreBexFileConnectorFile;

namespace AlreBex.Service.Handlers.FolderConfiguration
{
    public class CreateFolderConfigurationCommandHandler : CommandHandler<CreateFolderConfigurationToken>
    {
        public override async Task HandleAsync(CreateFolderConfigurationToken? inputCommand)
        {
            // launch script
            var commandDirectory = inputCommand?.Directory.Replace(@"\", "/");

            // ArgumentList passes each entry as it is. The script therefore receives 2>&1 as its
            // first argument and the directory, with backslashes turned to slashes, as its second;
            // a null token gives an empty second argument.
            var arguments = new List<string>
            {
                "2>&1",
                commandDirectory
            };
            await FileHelper.RunFileAsync("create_folder_configuration", arguments);

            await OssConduitLocator.GetOssConduit().DispatchServerCommandToClientAsync(inputCommand);
        }
    }
}
