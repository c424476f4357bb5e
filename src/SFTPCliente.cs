/*
 * Wraps SSH.NET for one-shot SFTP jobs. The constructor splits a host:port string. Each operation
 * method opens its own log, builds a password-authenticated connection without the two curve25519
 * key exchanges, connects with a one-minute timeout, performs one transfer, listing or rename, and
 * disconnects. No connection outlives a call, so the methods can run in any order and repeatedly.
 * Each returns 1 on success and 0 when an exception is caught, after logging it.
 */
using Renci.SshNet;
using Renci.SshNet.Sftp;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System;

namespace TorroRia
{
    public class SFTPCliente
    {
        /// <summary>
        /// Holds only the host part after the constructor runs; the port goes to Porta.
        /// </summary>
        private string Servidor;
        private string Usuario;
        private string Senha;
        private int Porta;

        /// <summary>
        /// Example: "sftp.servidor.example:2222" gives Servidor "sftp.servidor.example" and Porta
        /// 2222, while "host" or "host:abc" gives port 22.
        /// </summary>
        public SFTPCliente(string pServidor, string pUsuario, string pSenha)
        {
            Servidor = pServidor;
            Usuario = pUsuario;
            Senha = pSenha;
            string[] SrvPorta = Servidor.Split(':');
            Servidor = SrvPorta[0];
            if (SrvPorta.Length > 1)
            {
                // TryParse leaves Porta at 0 when parsing fails, so it must be reset to 22 here.
                if (!int.TryParse(SrvPorta[1], out Porta))
                    Porta = 22;
            }
            else
                Porta = 22;
        }

        /// <summary>
        /// Remote path is pOrigem + "/" + pArquivo; the local path is pDestino + pArquivo joined
        /// with no separator. Example: "/arquivos", "teste.dat", "C:\\dados\\" reads
        /// "/arquivos/teste.dat" into "C:\\dados\\teste.dat", so pDestino needs its trailing
        /// backslash.
        /// </summary>
        public int DownloadArquivo(string pOrigem, string pArquivo, string pDestino, string pArquivoErrorLog)
        {
            string PathDestino = pDestino + pArquivo;
            // This constructor overwrites any existing log. The password is logged only as "****".
            StreamWriter lFileLog = new StreamWriter(pArquivoErrorLog);
            lFileLog.WriteLine(String.Format("{0} => Argumentos : {1}:{2} - {3} - {4} - {5} - {6} - {7}", DateTime.Now, Servidor, Porta, Usuario, "****",  pDestino, pArquivo, pOrigem));
            // Setup Credentials and Server Information

            ConnectionInfo lConnectionInfo = new ConnectionInfo(Servidor, Porta, Usuario, new PasswordAuthenticationMethod(Usuario, Senha));
            // With both curve25519 names removed, negotiation must settle on another algorithm the
            // server also accepts. Otherwise Connect throws inside the try and the method returns
            // 0.
            lConnectionInfo.KeyExchangeAlgorithms.Remove("curve25519-sha256");
            lConnectionInfo.KeyExchangeAlgorithms.Remove("curve25519-sha256@libssh.org");

            using (var lSFTPClient = new SftpClient(lConnectionInfo))
            {
                try
                {
                    // Set before Connect so the one-minute limit also covers connecting.
                    lSFTPClient.ConnectionInfo.Timeout = TimeSpan.FromMinutes(1);
                    lSFTPClient.Connect();
                    lFileLog.WriteLine(String.Format("{0} => Conexão estabelecida com sucesso!", DateTime.Now));
                    // File.Create creates or truncates the local file before any bytes arrive.
                    using (FileStream fileStream = File.Create(PathDestino))
                    {
                        lSFTPClient.DownloadFile(pOrigem + "/" + pArquivo, fileStream);
                        lFileLog.WriteLine(String.Format("{0} => Arquivo baixado com sucesso : {1} !", DateTime.Now, PathDestino));
                    }
                    lFileLog.WriteLine(String.Format("{0} => Conexão encerrada com sucesso!", DateTime.Now));


                    lSFTPClient.Disconnect();
                    lFileLog.Close();

                    return 1;
                }
                catch (Exception err)
                {
                    // The exception is formatted whole, including its stack trace, unlike the
                    // rename and listing methods, which log only the message.
                    lFileLog.WriteLine("Ocorreu erro no Download: '{0}'", err);
                    lFileLog.Close();

                    lSFTPClient.Disconnect();
                    return 0;
                }
            }
        }

        /// <summary>
        /// Parameter order differs from download: the remote directory comes first, the local
        /// directory third. Example: "/entrada", "teste.dat", "C:\\dados\\" opens
        /// "C:\\dados\\teste.dat" and stores "teste.dat" in "/entrada".
        /// </summary>
        public int UploadArquivo(string pDestino, string pArquivo, string pOrigem, string pArquivoErrorLog)
        {
            StreamWriter lFileLog = new StreamWriter(pArquivoErrorLog);
            lFileLog.WriteLine(String.Format("{0} => Argumentos : {1}:{2} - {3} - {4} - {5} - {6} - {7}", DateTime.Now, Servidor, Porta, Usuario, "****",  pDestino, pArquivo, pOrigem));
            // Setup Credentials and Server Information

            ConnectionInfo lConnectionInfo = new ConnectionInfo(Servidor, Porta, Usuario, new PasswordAuthenticationMethod(Usuario, Senha));
            lConnectionInfo.KeyExchangeAlgorithms.Remove("curve25519-sha256");
            lConnectionInfo.KeyExchangeAlgorithms.Remove("curve25519-sha256@libssh.org");

            using (var lSFTPClient = new SftpClient(lConnectionInfo))
            {
                try
                {
                    lSFTPClient.ConnectionInfo.Timeout = TimeSpan.FromMinutes(1);

                    lSFTPClient.Connect();
                    lFileLog.WriteLine(String.Format("{0} => Conexão estabelecida com sucesso!", DateTime.Now));
                    // FileMode.Open throws when the local file is missing; that yields 0 and, from
                    // Program, triggers the retries.
                    using (FileStream fileStream = new FileStream(pOrigem + pArquivo, FileMode.Open))
                    {
                        // The upload below uses a bare file name, so the working directory decides
                        // where it lands.
                        lSFTPClient.ChangeDirectory(pDestino);
                        lSFTPClient.BufferSize = 4 * 1024; // bypass Payload error large files
                        // Path.GetFileName drops any folder part of pArquivo, so only the name
                        // reaches the server.
                        lSFTPClient.UploadFile(fileStream, Path.GetFileName(pOrigem + pArquivo));
                        lFileLog.WriteLine(String.Format("{0} => Arquivo enviado com sucesso : {1} !", DateTime.Now, (pOrigem + pArquivo)));
                    }
                    lFileLog.WriteLine(String.Format("{0} => Conexão encerrada.", DateTime.Now));


                    lSFTPClient.Disconnect();
                    lFileLog.Close();

                    return 1;
                }
                catch (Exception err)
                {
                    lFileLog.WriteLine("Ocorreu erro no Upload: '{0}'", err);
                    lFileLog.Close();
                    lSFTPClient.Disconnect();
                    return 0;
                }
            }
        }

        /// <summary>
        /// Both names are relative to pDiretorio, because the working directory changes before the
        /// rename.
        /// </summary>
        public int RenomeiaArquivo(string pDiretorio, string pOrigem, string pDestino, string pArquivoErrorLog)
        {
            StreamWriter lFileLog = new StreamWriter(pArquivoErrorLog);
            lFileLog.WriteLine(String.Format("{0} => Argumentos : {1}:{2} - {3} - {4} - {5} - {6} - {7} ", DateTime.Now, Servidor, Porta, Usuario, "****",  pDiretorio, pOrigem, pDestino));
            // Setup Credentials and Server Information

            ConnectionInfo lConnectionInfo = new ConnectionInfo(Servidor, Porta, Usuario, new PasswordAuthenticationMethod(Usuario, Senha));
            lConnectionInfo.KeyExchangeAlgorithms.Remove("curve25519-sha256");
            lConnectionInfo.KeyExchangeAlgorithms.Remove("curve25519-sha256@libssh.org");

            using (var lSFTPClient = new SftpClient(lConnectionInfo))
            {
                try
                {
                    lSFTPClient.ConnectionInfo.Timeout = TimeSpan.FromMinutes(1);
                    lSFTPClient.Connect();
                    lFileLog.WriteLine(String.Format("{0} => Conexão estabelecida com sucesso!", DateTime.Now));
                    lSFTPClient.ChangeDirectory(pDiretorio);
                    lSFTPClient.RenameFile(pOrigem, pDestino);
                    lFileLog.WriteLine(String.Format("{0} => Arquivo renomeado com sucesso : {1} => {2}", DateTime.Now, pOrigem, pDestino));
                    lSFTPClient.Disconnect();
                    lFileLog.WriteLine(String.Format("{0} => Conexão encerrada.", DateTime.Now));
                    lFileLog.Close();

                    return 1;
                }
                catch (Exception err)
                {
                    // Only the message goes to the console and the log.
                    System.Console.WriteLine("Erro: " + err.Message);

                    lFileLog.WriteLine("Ocorreu erro no Listar Arquivos: {0} : {1}", 0, err.Message);
                    lFileLog.Close();
                    lSFTPClient.Disconnect();
                    return 0;
                }
            }
        }

        /// <summary>
        /// Writes the names of plain files in pDiretorio that start with pPrefixo, one per line. An
        /// empty prefix matches every file; directories are skipped.
        /// </summary>
        public int ListaArquivos(string pDiretorio, string pPrefixo, string pDestino, string pArquivoErrorLog)
        {
            StreamWriter lFileLog = new StreamWriter(pArquivoErrorLog);
            lFileLog.WriteLine(String.Format("{0} => Argumentos : {1}:{2} - {3} - {4} - {5} - {6} - {7}", DateTime.Now, Servidor, Porta, Usuario, "****",  pDiretorio, pPrefixo, pDestino));
            // Setup Credentials and Server Information

            ConnectionInfo lConnectionInfo = new ConnectionInfo(Servidor, Porta, Usuario, new PasswordAuthenticationMethod(Usuario, Senha));
            lConnectionInfo.KeyExchangeAlgorithms.Remove("curve25519-sha256");
            lConnectionInfo.KeyExchangeAlgorithms.Remove("curve25519-sha256@libssh.org");

            using (var lSFTPClient = new SftpClient(lConnectionInfo))
            {
                try
                {
                    lSFTPClient.ConnectionInfo.Timeout = TimeSpan.FromMinutes(1);
                    lSFTPClient.Connect();
                    lFileLog.WriteLine(String.Format("{0} => Conexão estabelecida com sucesso!", DateTime.Now));
                    // The output name is fixed and joined to pDestino without a separator, and any
                    // earlier listing is overwritten.
                    var lWriter = new StreamWriter(pDestino + "listaarquivos.txt");

                    // The filter runs lazily while the foreach walks the list that ListDirectory
                    // fetched.
                    IEnumerable<ISftpFile> files = lSFTPClient.ListDirectory(pDiretorio).Where(f => f.Name.StartsWith(pPrefixo) && !f.IsDirectory);
                    foreach (var file in files)
                    {
                        lWriter.WriteLine(file.Name);
                    }
                    // All names have been written by this point, so disconnecting before closing
                    // the writers loses nothing.
                    lSFTPClient.Disconnect();
                    lFileLog.WriteLine(String.Format("{0} => Conexão encerrada.", DateTime.Now));
                    lWriter.Close();
                    lFileLog.Close();

                    return 1;
                }
                catch (Exception err)
                {
                    System.Console.WriteLine("Erro: " + err.Message);

                    lFileLog.WriteLine("Ocorreu erro no Listar Arquivos: {0} : {1}", 0, err.Message);
                    lFileLog.Close();
                    lSFTPClient.Disconnect();
                    return 0;
                }
            }
        }
    }
}
