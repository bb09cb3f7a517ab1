/*
 * Runs one signing pass through libfwtool, passing a command line built from fixed file paths and
 * returning InitLibrary's result.
 */
namespace FWToolWrapper
{
    public class Test
    {
        public int Test1()
        {
            string path = @"C:\Users\jdoe\Desktop\ProyectoCliente\Ciberseguridad-Lab\TestFirmaFW\";
            string certPath = path + @"xZ_ICT_Client_me.pem";
            string keyPath = path + @"xZ_ICT_Client_prk_me.pem";

            string mailPath = path + "dlfa-2A24mmBZ000000xmx0-2032070-0-9-1-0C00-B24-DEVEL";
            string mailOutFirmado = path + "dlfa-2A24mmBZ000000xmx0-2032070-0-9-1-0C00-B24-DEVEL-OUT";

            // The array is laid out like argv: program name first, then -sign with input, output,
            // key, signer certificate and passphrase options.
            return libfwtool.InitLibrary(new string[] { "fwtool", "-sign", "-in", mailPath, "-out", mailOutFirmado, "-inkey", keyPath, "-signer", certPath, "-passin", "pass:KEY_PASSWORD_PLACEHOLDER" });
        }
    }
}
