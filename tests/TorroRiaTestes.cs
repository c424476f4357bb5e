/*
 * Runs the SFTP client program end to end against a local sshd, then checks the files on disk and
 * the log it writes. Most tests call the program's entry point with eight arguments: server, user,
 * password, action letter, remote folder, name, local folder and log file. xUnit builds a new
 * instance for each test, so the constructor gives every test its own Guid-named remote and local
 * folders, and Dispose deletes both. The remote folder is created straight on this machine's disk,
 * so the server must run locally and the tests need permission to chown.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace TorroRia.Testes
{
    // Roda contra o sshd do OpenSSH em 127.0.0.1:2222, subido por servidor-sftp.sh (como root).
    public class TorroRiaTestes : IDisposable
    {
        private const string Servidor = "127.0.0.1:2222";
        private readonly string PastaRemota = "/home/usuario_sftp/teste_" + Guid.NewGuid().ToString("N");
        /// <summary>
        /// The trailing slash is needed because the tests and the program append file names
        /// directly, as in PastaLocal + "a.txt".
        /// </summary>
        private readonly string PastaLocal = Path.Combine(Path.GetTempPath(), "torroria_" + Guid.NewGuid().ToString("N")) + "/";
        private readonly string ArquivoLog;

        public TorroRiaTestes()
        {
            Directory.CreateDirectory(PastaRemota);
            // "usuario_sftp:" with a trailing colon sets both the owner and that user's login
            // group. WaitForExit makes sure ownership is set before the test runs, so the server
            // can write there.
            Process.Start("chown", "usuario_sftp: " + PastaRemota).WaitForExit();
            Directory.CreateDirectory(PastaLocal);
            // The log sits inside the local folder, so Dispose removes it together with the
            // downloads.
            ArquivoLog = PastaLocal + "torroria.log";
        }

        public void Dispose()
        {
            Directory.Delete(PastaRemota, true);
            Directory.Delete(PastaLocal, true);
        }

        private void CriaRemoto(string pNome, string pConteudo)
        {
            File.WriteAllText(Path.Combine(PastaRemota, pNome), pConteudo);
        }

        // Chama o Main do programa, como o usuário o chama pela linha de comando.
        private static void Executa(params string[] pArgs)
        {
            // Main takes a single string[] parameter, so the array is wrapped in an object[] to
            // become that one argument.
            typeof(SFTPCliente).Assembly.EntryPoint.Invoke(null, new object[] { pArgs });
        }

        private void ExecutaAcao(string pServidor, string pAcao, string pRemoto, string pNome, string pLocal)
        {
            Executa(pServidor, "usuario_sftp", "senha_xyz", pAcao, pRemoto, pNome, pLocal, ArquivoLog);
        }

        [Fact]
        public void Download_BaixaSoOArquivoNomeado()
        {
            CriaRemoto("a.txt", "conteudo a");
            CriaRemoto("b.txt", "conteudo b");
            ExecutaAcao(Servidor, "D", PastaRemota, "a.txt", PastaLocal);
            Assert.Equal("conteudo a", File.ReadAllText(PastaLocal + "a.txt"));
            Assert.False(File.Exists(PastaLocal + "b.txt"));
        }

        [Fact]
        public void Upload_EnviaArquivoParaPastaRemota()
        {
            File.WriteAllText(PastaLocal + "envio.txt", "dados enviados");
            ExecutaAcao(Servidor, "U", PastaRemota, "envio.txt", PastaLocal);
            Assert.Equal("dados enviados", File.ReadAllText(PastaRemota + "/envio.txt"));
            Assert.Contains("Arquivo enviado com sucesso", File.ReadAllText(ArquivoLog));
        }

        [Fact]
        public void Lista_GravaSoOsArquivosComOPrefixo()
        {
            CriaRemoto("SPPR_1.txt", "1");
            CriaRemoto("SPPR_2.txt", "2");
            CriaRemoto("outro.txt", "3");
            Directory.CreateDirectory(PastaRemota + "/SPPR_pasta");
            ExecutaAcao(Servidor, "L", PastaRemota, "SPPR_", PastaLocal);
            // SPPR_pasta matches the prefix but must not be listed, so only files count. Sorting
            // removes any dependence on the server's listing order.
            Assert.Equal(new[] { "SPPR_1.txt", "SPPR_2.txt" }, File.ReadAllLines(PastaLocal + "listaarquivos.txt").OrderBy(l => l));
        }

        [Fact]
        public void Renomeia_TrocaONomeNaPastaRemota()
        {
            CriaRemoto("velho.txt", "conteudo");
            // For a rename, the slot that normally holds the local folder carries the new name.
            ExecutaAcao(Servidor, "R", PastaRemota, "velho.txt", "novo.txt");
            Assert.Equal("conteudo", File.ReadAllText(PastaRemota + "/novo.txt"));
            Assert.False(File.Exists(PastaRemota + "/velho.txt"));
        }

        [Theory]
        [InlineData("Z", 8)]
        [InlineData("D", 6)]
        public void Sintaxe_AcaoDesconhecidaOuArgumentosDeMenos_NaoMexeEmNada(string pAcao, int pQuantidade)
        {
            CriaRemoto("a.txt", "a");
            // "Z" with all eight arguments tests an unknown action. "D" with six drops the local
            // folder and the log.
            string[] lArgs = { Servidor, "usuario_sftp", "senha_xyz", pAcao, PastaRemota, "a.txt", PastaLocal, ArquivoLog };
            var lSaida = new StringWriter();
            var lConsole = Console.Out;
            // Standard output is captured so the usage text can be checked. The finally block
            // restores it even if Main throws.
            Console.SetOut(lSaida);
            try
            {
                Executa(lArgs.Take(pQuantidade).ToArray());
            }
            finally
            {
                Console.SetOut(lConsole);
            }
            Assert.StartsWith("Sintaxe é TorroRia", lSaida.ToString());
            // An empty local folder also proves that no log file was written.
            Assert.Empty(Directory.GetFileSystemEntries(PastaLocal));
            Assert.Equal(new[] { PastaRemota + "/a.txt" }, Directory.GetFileSystemEntries(PastaRemota));
        }

        [Fact]
        public void Erros_DoServidor_RetornamZeroERegistramNoLog()
        {
            // The class is called directly so the return value can be checked; a failed login
            // gives 0 and logs the server's message.
            Assert.Equal(0, new SFTPCliente(Servidor, "usuario_sftp", "senha_errada").ListaArquivos(PastaRemota, "", PastaLocal, ArquivoLog));
            Assert.Contains("Permission denied", File.ReadAllText(ArquivoLog));

            var lCliente = new SFTPCliente(Servidor, "usuario_sftp", "senha_xyz");
            Assert.Equal(0, lCliente.DownloadArquivo(PastaRemota, "nao_existe.txt", PastaLocal, ArquivoLog));
            Assert.Contains("Ocorreu erro no Download", File.ReadAllText(ArquivoLog));

            File.WriteAllText(PastaLocal + "envio.txt", "dados");
            // Uploading into a remote subfolder that does not exist must fail.
            Assert.Equal(0, lCliente.UploadArquivo(PastaRemota + "/nao_existe", "envio.txt", PastaLocal, ArquivoLog));
            Assert.Contains("Ocorreu erro no Upload", File.ReadAllText(ArquivoLog));
        }

        [Theory]
        [InlineData("127.0.0.1")]
        [InlineData("127.0.0.1:porta")]
        public void Porta_AusenteOuNaoNumerica_Usa22(string pServidor)
        {
            ExecutaAcao(pServidor, "L", PastaRemota, "SPPR_", PastaLocal);
            Assert.Contains(" : 127.0.0.1:22 - ", File.ReadLines(ArquivoLog).First());
        }
    }
}
