// Stand-in for the core downloader library, which cannot be had here: the deployment switch.
namespace MuseHub.Core;

public static class DeploymentEnvironment
{
    public static bool IsProduction { get; private set; } = true;

    public static void Initialize(bool isProduction) => IsProduction = isProduction;
}
