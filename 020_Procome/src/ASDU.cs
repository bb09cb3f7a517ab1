/*
 * Plain data holders: ASDU carries one message's header bytes and payload and copies itself into
 * another instance, and st_fich_compacto groups a profile name, checksums and two file records.
 */
using System;
using System.Collections.Generic;

namespace Procome
{
    public class ASDU
    {
        public byte u8nASDU;
        public byte u8VSQ;
        public byte u8COT;
        public byte u8ComAddress;
        public byte u8FUN;
        public byte u8INF;
        public byte[] Datos;
        public byte u8LongDatos;

        public ASDU()
        {

        }

        public void CopyTo(ASDU destino)
        {
            destino.u8nASDU = u8nASDU;
            destino.u8VSQ = u8VSQ;
            destino.u8COT = u8COT;
            destino.u8ComAddress = u8ComAddress;
            destino.u8FUN = u8FUN;
            destino.u8INF = u8INF;
            // Array.CopyTo writes into the destination's existing array, so destino.Datos must
            // already exist and be at least as long as Datos; bytes are copied, not the reference.
            Datos.CopyTo(destino.Datos, 0);
            destino.u8LongDatos = u8LongDatos;
        }

        public override string ToString ()
        {
            // Only the number, FUN and INF appear, e.g. 5, 254, 0 gives "ASDU= 5,FUN: 254, INF:
            // 0".
            return "ASDU= " + u8nASDU.ToString () + ",FUN: " + u8FUN.ToString () + ", INF: " + u8INF.ToString ();
        }
    }

    // Archivo de configuración
    public class st_fich_config
    {
        public byte tipofichero;
        public UInt64 tamaniofich;
        public byte[] datos_fichero;


        public st_fich_config()
        {

        }
    }

    public class st_fich_compacto
    {
        public int size_nomperfil;
        public byte[] nomperfil;
        public UInt32 numchks;
        public UInt32[] lista_checksums;
        public st_fich_config fich_compilado;
        public st_fich_config fich_configuracion;

        public st_fich_compacto()
        {
            // Both records start non-null, but their datos_fichero arrays stay null.
            this.fich_compilado = new st_fich_config();
            this.fich_configuracion = new st_fich_config();
        }
    }
}
