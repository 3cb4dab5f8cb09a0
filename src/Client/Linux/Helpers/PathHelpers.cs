/*
 * Finds system CA certificates and exports them to OpenSSL through libc setenv, and removes
 * leftover per-user data folders when they hold no files. The certificate search walks the
 * directories in list order, keeping the first bundle file and the first "certs" subdirectory it
 * sees, which may come from different directories, and stops as soon as both are known.
 */
using System.Runtime.InteropServices;
using Microsoft.Extensions.Logging;
using MuseHub.Core;

namespace Dorbeza.Client.Linux.Helpers;

public static class PathHelpers
{
    /// <summary>
    /// Changes the native process environment that OpenSSL reads. An overwrite value of 1 replaces
    /// existing values, and a return of -1 means failure.
    /// </summary>
    [DllImport("libc", EntryPoint = "setenv")]
    static extern int setenv(string name, string value, int overwrite);

    /// <summary>
    /// Searched in this order, so earlier entries take priority.
    /// </summary>
    private static readonly List<string> _certDirectories = new()
    {
        "/var/ssl",
        "/usr/share/ssl",
        "/usr/local/ssl",
        "/usr/local/openssl",
        "/usr/local/etc/openssl",
        "/usr/local/share",
        "/usr/lib/ssl",
        "/usr/ssl",
        "/etc/openssl",
        "/etc/pki/ca-trust/extracted/pem",
        "/etc/pki/tls",
        "/etc/ssl",
        "/etc/certs",
        "/opt/etc/ssl",
        "/data/data/com.termux/files/usr/etc/tls",
        "/boot/system/data/ssl"
    };
    
    /// <summary>
    /// Within one directory the first existing name wins; entries with "certs/" look inside its
    /// certs subfolder.
    /// </summary>
    private static readonly List<string> _certFileNames = new()
    {
        "cert.pem",
        "certs.pem",
        "ca-bundle.pem",
        "cacert.pem",
        "ca-certificates.crt",
        "certs/ca-certificates.crt",
        "certs/ca-root-nss.crt",
        "certs/ca-bundle.crt",
        "CARootCertificates.pem",
        "tls-ca-bundle.pem"
    };

    public static ValueResult SetOpenSSLCertsPath(ILogger logger)
    {
        string certsDir = null;
        string certFile = null;
        
        foreach (var certDirectory in _certDirectories)
        {
            // Once a bundle file is found, later directories are checked only for a certs folder.
            if (string.IsNullOrEmpty(certFile))
            {
                certFile = _certFileNames
                    .Select(x => Path.Combine(certDirectory, x))
                    .FirstOrDefault(File.Exists);
            }

            // Example: if /usr/lib/ssl has a certs folder but no bundle and /etc/ssl has cert.pem,
            // the result is SSL_CERT_DIR=/usr/lib/ssl/certs with SSL_CERT_FILE=/etc/ssl/cert.pem.
            if (string.IsNullOrEmpty(certsDir) &&
                Directory.Exists(Path.Combine(certDirectory, "certs")))
            {
                certsDir = Path.Combine(certDirectory, "certs");
            }

            // Both values are required. A system with only one of them reaches the failure result
            // after the loop.
            if (!string.IsNullOrEmpty(certsDir) && !string.IsNullOrEmpty(certFile))
            {
                logger.LogInformation("Setting {EnvironmentVariable} to {Value}", "SSL_CERT_DIR", certsDir);
                if (setenv("SSL_CERT_DIR", certsDir, 1) == -1)
                {
                    return ValueResult.Failure("Unable to set Environment Variable");
                }
                logger.LogInformation("Setting {EnvironmentVariable} to {Value}", "SSL_CERT_FILE", certFile);
                // If this call fails, SSL_CERT_DIR stays set from the previous step.
                if (setenv("SSL_CERT_FILE", certFile, 1) == -1)
                {
                    return ValueResult.Failure("Unable to set Environment Variable");
                }
                return ValueResult.Success();
            }
        }
        
        return ValueResult.Failure("Unable to find certificate directory. OpenSSL (or equivalent) may not be installed on this system?");
    }

    /// <summary>
    /// Checks ~/.muse-hub and ~/.muse-sounds-manager, first removing the downloads subfolder and
    /// then the folder itself when neither holds files.
    /// </summary>
    public static void DeleteOldDataDirectoriesIfEmpty(ILogger logger)
    {
        List<string> paths = new List<string>
        {
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".muse-hub"),
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile),
                ".muse-sounds-manager")
        };

        foreach (string path in paths)
        {
            if (Directory.Exists(path))
            {
                string downloadsPath = Path.Combine(path, "downloads");
                try
                {
                    // Only files are counted; leftover subdirectories make the non-recursive
                    // Delete throw, which the catch logs.
                    if (Directory.Exists(downloadsPath) && (Directory.GetFiles(downloadsPath)).Length == 0)
                    {
                        Directory.Delete(downloadsPath);
                    }
                    else
                    {
                        logger.LogWarning("Cannot delete {Path} as there are unexpected files!", downloadsPath);
                    }
                }
                catch (Exception ex)
                {
                    logger.LogWarning(ex, "Cannot delete {Path} as there are unexpected files!", downloadsPath);
                }

                // Checked again after the downloads removal, since that subfolder would otherwise
                // block deleting its parent.
                if (Directory.Exists(path) && (Directory.GetFiles(path)).Length == 0)
                {
                    try
                    {
                        Directory.Delete(path);
                    }
                    catch (Exception ex)
                    {
                        logger.LogWarning(ex, "Cannot delete {Path} as there are unexpected files!", path);
                    }
                }
                else
                {
                    logger.LogWarning("Cannot delete {Path} as there are unexpected files!", path);
                }
            }
        }
    }
}
