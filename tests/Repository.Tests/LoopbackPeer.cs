using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace Repository.Tests
{
    /// <summary>
    /// A server from the machine's packages (vsftpd, OpenSSH's sshd, Apache with mod_dav) started on 127.0.0.1 with
    /// its own configuration and data in a temporary folder, stopped again at Dispose.
    /// </summary>
    public sealed class LoopbackPeer : IDisposable
    {
        public const string Host = "127.0.0.1";
        public readonly string Dir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "RepositoryPeer-" + Guid.NewGuid().ToString("N"));
        private Process _process;

        public LoopbackPeer()
        {
            Directory.CreateDirectory(Dir);
        }

        public string At(string name) { return System.IO.Path.Combine(Dir, name); }

        public static void Run(string program, string arguments)
        {
            using (var process = Process.Start(new ProcessStartInfo(program, arguments) { UseShellExecute = false, RedirectStandardError = true }))
            {
                process.WaitForExit();
                if (process.ExitCode != 0)
                    throw new InvalidOperationException(program + " " + arguments + ": " + process.StandardError.ReadToEnd());
            }
        }

        /// <summary>Starts the server and waits until its port takes connections.</summary>
        public void Start(string program, string arguments, int port)
        {
            _process = Process.Start(new ProcessStartInfo(program, arguments) { UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true });
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    using (new TcpClient(Host, port))
                        return;
                }
                catch (SocketException)
                {
                    if (_process.HasExited)
                        throw new InvalidOperationException(program + ": " + _process.StandardError.ReadToEnd());
                    Thread.Sleep(100);
                }
            }
            throw new TimeoutException(program + " does not answer on port " + port);
        }

        public void Dispose()
        {
            if (_process != null && !_process.HasExited)
            {
                Run("kill", _process.Id.ToString());
                _process.WaitForExit(5000);
            }
            Directory.Delete(Dir, true);
        }

        /// <summary>vsftpd for anonymous users who may upload, make folders, rename and delete in /pub.</summary>
        public static LoopbackPeer Ftp(int port)
        {
            var peer = new LoopbackPeer();
            Directory.CreateDirectory(peer.At("root/pub"));
            Run("chown", "ftp " + peer.At("root/pub"));
            File.WriteAllText(peer.At("vsftpd.conf"), string.Join("\n",
                "listen=YES", "listen_address=" + Host, "listen_port=" + port, "background=NO", "seccomp_sandbox=NO",
                "anonymous_enable=YES", "no_anon_password=YES", "local_enable=NO", "write_enable=YES", "anon_root=" + peer.At("root"),
                "anon_upload_enable=YES", "anon_mkdir_write_enable=YES", "anon_other_write_enable=YES", "anon_world_readable_only=NO",
                "anon_umask=022", "pasv_enable=YES", "pasv_address=" + Host, "pasv_min_port=" + (port + 100), "pasv_max_port=" + (port + 150),
                "secure_chroot_dir=/var/run/vsftpd/empty", "") );
            peer.Start("/usr/sbin/vsftpd", peer.At("vsftpd.conf"), port);
            return peer;
        }

        /// <summary>sshd whose SFTP subsystem lets the current user in with the key in the file "id".</summary>
        public static LoopbackPeer Sftp(int port)
        {
            var peer = new LoopbackPeer();
            Directory.CreateDirectory("/run/sshd");
            Run("ssh-keygen", "-q -t rsa -b 2048 -N \"\" -f " + peer.At("host"));
            Run("ssh-keygen", "-q -t rsa -b 2048 -m PEM -N \"\" -f " + peer.At("id"));
            File.WriteAllText(peer.At("sshd_config"), string.Join("\n",
                "Port " + port, "ListenAddress " + Host, "HostKey " + peer.At("host"), "PidFile " + peer.At("sshd.pid"),
                "AuthorizedKeysFile " + peer.At("id.pub"), "StrictModes no", "PasswordAuthentication no", "UsePAM no",
                "PermitRootLogin prohibit-password", "Subsystem sftp internal-sftp", ""));
            Directory.CreateDirectory(peer.At("data"));
            peer.Start("/usr/sbin/sshd", "-D -e -f " + peer.At("sshd_config"), port);
            return peer;
        }

        /// <summary>Apache with mod_dav serving the folder "dav" at the root, locks in "lock".</summary>
        public static LoopbackPeer WebDav(int port)
        {
            var peer = new LoopbackPeer();
            Directory.CreateDirectory(peer.At("dav"));
            Directory.CreateDirectory(peer.At("lock"));
            Run("chown", "www-data " + peer.At("dav") + " " + peer.At("lock"));
            const string modules = "/usr/lib/apache2/modules/";
            File.WriteAllText(peer.At("httpd.conf"), string.Join("\n",
                "Listen " + Host + ":" + port, "ServerName localhost", "PidFile " + peer.At("httpd.pid"), "DefaultRuntimeDir " + peer.Dir,
                "ErrorLog " + peer.At("error.log"), "User www-data", "Group www-data",
                "LoadModule mpm_event_module " + modules + "mod_mpm_event.so", "LoadModule authz_core_module " + modules + "mod_authz_core.so",
                "LoadModule dav_module " + modules + "mod_dav.so", "LoadModule dav_fs_module " + modules + "mod_dav_fs.so",
                "DocumentRoot " + peer.At("dav"), "DavLockDB " + peer.At("lock/DavLock"),
                "<Directory " + peer.At("dav") + ">", "Dav On", "Require all granted", "</Directory>", ""));
            peer.Start("/usr/sbin/apache2", "-DFOREGROUND -f " + peer.At("httpd.conf"), port);
            return peer;
        }
    }
}
