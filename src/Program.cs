/*
 * Runs one SFTP operation chosen by the command line. args[3], upper-cased, selects download,
 * upload, listing or rename, and each of these needs at least seven arguments; an optional eighth
 * names the log file. Every branch builds an SFTPCliente from host, user and password and calls
 * the matching method. An unknown action or too few arguments ends in the usage text.
 */
using System;

namespace TorroRia
{
    internal class Program
    {
        static void Main(string[] args)
        {
            // "X" stands for "show usage". It stays set when fewer than four arguments arrive, and
            // the final else restores it for any action that matched no branch.
            String acao = "X";
            if (args.Length > 3)
            {
                // Upper-casing lets "d" and "D" both select download.
                acao = args[3].ToUpper();

                if (acao.Equals("D") && args.Length > 6)
                {
                    SFTPCliente lSftpCliente = new SFTPCliente(args[0], args[1], args[2]);
                    String arquivoerros = "ErrDownload.log";
                    if (args.Length > 7)
                        arquivoerros = args[7];
                    lSftpCliente.DownloadArquivo(args[4], args[5], args[6], arquivoerros);
                }
                else
                {
                    if (acao.Equals("U") && args.Length > 6)
                    {
                        SFTPCliente lSftpCliente = new SFTPCliente(args[0], args[1], args[2]);
                        String arquivoerros = "ErrUpload.log";
                        if (args.Length > 7)
                            arquivoerros = args[7];

                        int Count = 0;

                        // The upload is evaluated before the counter test, so with constant
                        // failure calls happen at Count 0 through 10: up to 11 attempts with 10
                        // pauses of 2 seconds. A return of 1 ends the loop at once. Each attempt
                        // reopens the log with a fresh StreamWriter, so the file keeps only the
                        // last attempt.
                        while (lSftpCliente.UploadArquivo(args[4], args[5], args[6], arquivoerros) == 0 && Count < 10)
                        {
                            System.Threading.Thread.Sleep(2000);
                            Count++;
                        }
                    }
                    else
                    {
                        if (acao.Equals("L") && args.Length > 6)
                        {
                            SFTPCliente lSftpCliente = new SFTPCliente(args[0], args[1], args[2]);
                            String arquivoerros = "ErrLista.log";
                            if (args.Length > 7)
                                arquivoerros = args[7];
                            lSftpCliente.ListaArquivos(args[4], args[5], args[6], arquivoerros);
                        }
                        else
                        {
                            if (acao.Equals("R") && args.Length > 6)
                            {
                                SFTPCliente lSftpCliente = new SFTPCliente(args[0], args[1], args[2]);
                                String arquivoerros = "ErrLista.log";
                                // The outer test already guarantees seven arguments. So the log
                                // path becomes args[6], which is also the new name passed to the
                                // rename, unless args[7] overrides it.
                                if (args.Length > 6)
                                {
                                    arquivoerros = args[6];
                                    if (args.Length > 7)
                                        arquivoerros = args[7];
                                }
                                lSftpCliente.RenomeiaArquivo(args[4], args[5], args[6], arquivoerros);
                            }
                            else
                                acao = "X";

                        }
                    }
                }
            }
            // Reached when the action is unknown, too few arguments were given, or none at all.
            if (acao.Equals("X"))
            {
                System.Console.WriteLine("Sintaxe é TorroRia args[0..7], onde:");
                System.Console.WriteLine("  args[0]: <Site_SFTP:Porta>. Ex.: sftp.servidor.example:22");
                System.Console.WriteLine("  args[1]: <Usuário>. Ex.: usuario_sftp");
                System.Console.WriteLine("  args[2]: <Senha>. Ex.: senha_xyz");
                System.Console.WriteLine("  args[3]: <Ação>. Ex.: D=Download, U=Upload, L=Lista, R=Remover");
                System.Console.WriteLine("  args[4]: <Path_e/ou_Arquivo_Site>. Ex.: /arquivos/teste.dat");
                System.Console.WriteLine("  args[5]: <Prefixo Ou nome do arquivo >. Ex.: SPPR_Lista_Preco_");
                System.Console.WriteLine("  args[6]: <Path_e/ou_Arquivo_Local>. Ex.: C:\\Apollo\\Arquivo.dat");
                System.Console.WriteLine("  args[7]: <Path_Arquivo_Log>. Ex.: C:\\Apollo\\ErroLog.txt");
            }
        }
    }
}
