using ICSharpCode.SharpZipLib.Zip;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using Microsoft.Practices.Prism.Modularity;
using Cymemex.Common.CentralError;
using Cymemex.Common.ICFDataManager.Interfaces;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.Infrastructure.ExtensionMethods;
using Cymemex.Common.Infrastructure.Services;
using Cymemex.Common.Infrastructure.Services.OleDB;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.ResourceLibrary.Translation;
using Cymemex.Common.TracerScreen;
using IED = Cymemex.Common.ICFDataManager.Models.IED;
using Item = Cymemex.Common.ICFDataManager.Models.Item;
using static Cymemex.Common.ResourceLibrary.Constants;
using static Cymemex.Common.ResourceLibrary.GlobalVariables;
using static Cymemex.Common.ResourceLibrary.CYMEMEX_Path;
using static Cymemex.Common.ResourceLibrary.CYMEMEXFileMngr;

namespace LogicBuildSpace
{
    public partial class LogicBuild : IModule
    {
        /// <summary>
        /// Devuelve el path del doideName correspondiente al doi buscado por el intId o el path
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        private string HazGetElementFromDOIMapping(string s)
        {
            s = EntreParent(s);
            string[] LParam = s.SpecialSplitCSVParam();

            UInt16 iSelectedDOI = Convert.ToUInt16(LParam[0].Trim());
            string strSearchType = LParam[1].Trim();
            // The index is used only if it falls inside the mapping. Out-of-range indexes and an
            // empty mapping both return an empty string. Convert.ToUInt16 throws on negative or
            // non-numeric input.
            if (doiMapping.Any() && doiMapping.Count() > iSelectedDOI)
            {
                // Any search type other than exactly "intId" returns the second tuple element, the
                // path.
                if (strSearchType == "intId")
                    return doiMapping[iSelectedDOI].Item1;
                else
                    return doiMapping[iSelectedDOI].Item2;
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Devuelve el elemento del atributo del nodo de usuario (UserNode)
        /// que sea [valor1,valor2,valor3]. 
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        private string HazGetValueOfUserNode(string s)
        {
            try
            {
                string UserNodeValue = GetAttributeValueFromUserNode(s);
                // An empty attribute value here is not treated as an error and returns silently,
                // unlike the item count function below.
                if (string.IsNullOrEmpty(UserNodeValue))
                {
                    return string.Empty;
                }
                string[] LValoresContenidosEnPropiedadValue = UserNodeValue.SpecialSplitCSVParam();

                s = EntreParent(s);
                string[] LParam = s.SpecialSplitCSVParam();
                int indexofElement = 0;
                // The element index is optional. When the third parameter is missing or empty, the
                // first element (index 0) is used.
                if (LParam.Length == 3 && !string.IsNullOrEmpty(LParam[2]))
                {
                    indexofElement = Convert.ToInt32(LParam[2].Trim());
                }
                // An index past the end is reported and marks the operation as failed, rather than
                // throwing.
                if (indexofElement >= LValoresContenidosEnPropiedadValue.Count())
                {
                    CentralConsoleAndErrorManager.ThrowErrorDeveloper("HazGetValueOfUserNode: Index out of range (" + indexofElement.ToString() + "). Input parameters: " + s);
                    UltimaOperFuncOK = false;
                    return string.Empty;
                }
                return LValoresContenidosEnPropiedadValue[indexofElement].Trim();
            }
            catch (Exception ex)
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("HazGetValueOfUserNode Exception: " + ex.Message + " Input parameters: " + s);
                UltimaOperFuncOK = false;
                return string.Empty;
            }
        }

        /// <summary>
        /// Devuelve el numero de elementos del atributo del nodo de usuario (UserNode)
        /// que sea [valor1,valor2,valor3]. 
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        private string HazGetItemsNumberFromUserNodeAttribute(string s)
        {
            try
            {
                string UserNodeValue = GetAttributeValueFromUserNode(s);
                if (string.IsNullOrEmpty(UserNodeValue))
                {
                    CentralConsoleAndErrorManager.ThrowErrorDeveloper("HazGetItemsNumberFromAttribute: Unable to get attribute value. Input parameters: " + s);
                    UltimaOperFuncOK = false;
                    return string.Empty;
                }
                string[] LValoresContenidosEnPropiedadValue = UserNodeValue.SpecialSplitCSVParam();

                return LValoresContenidosEnPropiedadValue.Count().ToString();
            }
            catch (Exception ex)
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("HazGetItemsNumberFromAttribute Exception: " + ex.Message + " Input parameters: " + s);
                UltimaOperFuncOK = false;
                return string.Empty;
            }
        }

        private string HazGetMappingSettingValue(string s)
        {
            try
            {
                string settingName = EntreParent(s).Trim();
                // SingleOrDefault throws if two mapping settings share a name. A setting that is
                // not found yields "0", not an empty string.
                MappingSetting elementFromBase = IED_compilandose.IEC61850Config.MappingSettings.Setting.SingleOrDefault((MappingSetting setting) => setting.Name == settingName);
                return elementFromBase == null ? "0" : elementFromBase.Value.ToString();
            }
            catch (Exception ex)
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("HazGetMappingSettingValue Exception: " + ex.Message + " Input parameters: " + s);
                UltimaOperFuncOK = false;
                return string.Empty;
            }
        }

        #region FUNCIONES PARA TRATAR LAS RELACIONES BASE(o tablas) DE DATOS- (DBF)

        /// <summary>
        /// Lee la siguiente fila de la tabla.
        /// 
        /// Como no será muy frecuente que sea necesario realizar una lectura de fila
        /// de la tabla, pues las operaciones se realizarán directamente 
        /// accediendo a campos de la tabla la posición recordnumber
        /// </summary>
        /// <param name="drVarList"></param>
        /// <param name="recordNum"></param>
        private void ReadNextRecord(ref DataTableReader drVarList, int recordNum)
        {
            //lee y situa los apuntadores en la siguiente
            drVarList.Read();
        }

        /// <summary>
        /// Lee la variable qu]e se indica, en la posición marcada por el apuntador del tablereader
        /// </summary>
        /// <param name="drVarList"></param>
        /// <param name="varNum"></param>
        /// <returns></returns>
        public string ReadVarInRecord(ref DataTableReader drVarList, int varNum, string vartype)
        {
            string szVarReaded = "";
            int BUFFER_SIZE = 1024 * 1024;

            switch (vartype)
            {
                case "int32":
                    szVarReaded = drVarList.GetInt32(varNum).ToString();
                    break;
                case "int16":
                    szVarReaded = drVarList.GetInt16(varNum).ToString();
                    break;
                case "float":
                    szVarReaded = drVarList.GetFloat(varNum).ToString();
                    break;
                case "string":
                    szVarReaded = drVarList.GetString(varNum).ToString();
                    break;
                // For "memo" the bytes are read into the buffer but the result string stays empty.
                // Any type name not listed also returns an empty string.
                case "memo":
                    byte[] buffer = new byte[BUFFER_SIZE];
                    drVarList.GetBytes(varNum, 0, buffer, 0, BUFFER_SIZE);
                    break;
            }
            return szVarReaded;
        }

        /// <summary>
        /// Unlike the DataTableReader overload, this one advances the reader itself before reading,
        /// so callers must not call Read first or they will skip a row.
        /// </summary>
        public string ReadVarInRecord(ref OleDbDataReader dr, int varNum, string vartype)
        {
            string szVarReaded = "";
            int BUFFER_SIZE = 1024 * 1024;
            dr.Read();

            switch (vartype)
            {
                case "int32":
                    szVarReaded = dr.GetInt32(varNum).ToString();
                    break;
                case "int16":
                    szVarReaded = dr.GetInt16(varNum).ToString();
                    break;
                case "float":
                    szVarReaded = dr.GetFloat(varNum).ToString();
                    break;
                case "string":
                    szVarReaded = dr.GetString(varNum).ToString();
                    break;
                case "memo":
                    byte[] buffer = new byte[BUFFER_SIZE];
                    dr.GetBytes(varNum, 0, buffer, 0, BUFFER_SIZE);
                    break;
            }
            return szVarReaded;
        }

        /// <summary>
        /// Establece una conexion con la base de datos origen.
        ///
        /// Recibe el nombre de la base de datos origen (o libre)
        ///  (INCLUYENDO EL CAMINO DE ACCESO RELATIVO)
        /// Como operaría con bases de datos externas (servidor) debería poder indicarse la ip 
        /// 
        /// </summary>
        /// <returns></returns>
        private string HazConnectDDBB(string s)
        {
            string sRs = "";
            string szBDName = EntreParent(s);
            // The database name is appended directly to the temporary DBF path, so it must include
            // any subfolder and separator the path lacks.
            string szBDConnectionString = GlobalVariables.PathTempDbfsConfigZlog + szBDName;
            MinolioOleDBCon = new CYMEMEX_VFPOleDB(szBDConnectionString);
            if (MinolioOleDBCon == null)
            {
                UltimaOperFuncOK = false;
                return sRs;
            }
            else
            {
                // A connection whose provider is empty is still kept in MinolioOleDBCon, but the
                // operation is marked as failed.
                if (string.IsNullOrEmpty(MinolioOleDBCon.MinolioOleDBCon.Provider))
                {
                    UltimaOperFuncOK = false;
                }
                return sRs;
            }
        }

        /// <summary>
        /// Change the connection for the oleDB. Will be the same for the two oledb used in the setting builder, 
        /// so the number of the sql connection be incremented.
        /// Param <see cref="szBDName"/>.
        /// </summary>
        private string HazChangeDDBBConnection(string s)
        {
            string szBDName = EntreParent(s);
            // Unlike the connect function, this one resolves the name against the local app data
            // temp folder.
            string szBDConnectionString = GlobalVariables.LocalAppDataTempFolder + szBDName;
            return MinolioOleDBCon.ChangeConnection(szBDConnectionString).ToString();
        }

        /// <summary>
        /// Closes the actual ole DB connection.
        /// </summary>
        /// <returns></returns>
        private string HazCloseDDBBConnection(string s)
        {
            string sRs = "";
            EntreParent(s);

            if (MinolioOleDBCon != null)
            {
                // The imported DataSet is cleared and disposed together with the connection, so
                // later queries need it to be reassigned first.
                importDataSet.Clear();
                importDataSet.Dispose();
                MinolioOleDBCon.Dispose();
            }
            return sRs;
        }

        /// <summary>
        /// Realiza una query a la base de datos
        ///
        /// Como ya debería haberse abierto la base de datos, en realidad
        /// la abreivacion no tendría que llevar parametros(BDName),
        /// pues ya se creo la instancia (MinolioOleDBCon) . 
        /// 
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        private string HazGetQuery(string s)
        {
            string szRs = "";
            string p = EntreParent(s);
            string[] LParam = p.SpecialSplitCSVParam();

            if (LParam.Length < 2)
            {
                UltimaOperFuncOK = false;
                return szRs;
            }
            else
            {
                szRs = MinolioOleDBCon.QueryToDSTable(LParam[0], ref importDataSet, LParam[1]).ToString();
                return szRs;
            }
        }

        /// <summary>
        /// Dependiendo el tipo de aplicacion es posible que se necesite 
        /// poner la cadena de conexion explicitamente. Por ejemplo en el caso del IxnebexPower
        /// que hcae referencia a otra base de datos para leer las configuraciones de los IEDs
        /// con la configuracion de señales
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        private string HazGetQueryWithConnectString(string s)
        {
            string szRs = "";
            string p = EntreParent(s);
            string[] LParam = p.SpecialSplitCSVParam();

            if (LParam.Length < 3)
            {
                UltimaOperFuncOK = false;
                return szRs;
            }

            // Share Exclusive mode with pooling disabled opens the free-table folder only for this
            // query, and does not leave a pooled handle on it.
            string szCadenaDeConexion = "Provider=VFPOLEDB.1;Data Source=" + GlobalVariables.PathTempConfigZlogFreetables +
                                        LParam[2] + ";Mode=Share Exclusive; pooling=false;";
            szRs = MinolioOleDBCon.QueryToDSTable(LParam[0], ref importDataSet, LParam[1], szCadenaDeConexion).ToString();
            return szRs;
        }

        /// <summary>
        /// Borra todas las filas de la tabla campeada
        /// 
        /// Ya no crea un datatable sino que lo borra del dataset
        /// 
        /// Devuelve numero de filas borradas
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        private string HazClearTable(string s)
        {
            string szRs = "";
            string szTableName = EntreParent(s);

            if (importDataSet.Tables.Contains(szTableName))
            {
                MinolioOleDBCon.ClearTable(ref importDataSet, szTableName);
            }
            return szRs;
        }

        private string HazRemoveTable(string s)
        {
            string szRs = "";
            string szTableName = EntreParent(s);

            if (importDataSet.Tables.Contains(szTableName))
            {
                MinolioOleDBCon.RemoveTable(ref importDataSet, szTableName);
            }
            return szRs;
        }

        /// <summary>
        /// Cuenta los registros de la tabla especificada
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        private string HazCountRecords(string s)
        {
            string szTableName = EntreParent(s);
            int nRecords = 0;

            // Quotes are removed so that a table name written as a quoted literal in the script
            // still matches the DataSet table name. A missing table counts as zero records.
            szTableName = szTableName.Replace("\'", "");

            DataTable dt = importDataSet.Tables[szTableName];
            if (dt != null)
            {
                nRecords = dt.Rows.Count;
            }

            return nRecords.ToString();
        }

        /// <param name="s"></param>
        /// <returns></returns>
        string HazReadNextRecord(string s)
        {
            string szRs = "";
            string p = EntreParent(s);
            string[] LParam = p.SpecialSplitCSVParam();

            if (LParam.Length < 2)
            {
                UltimaOperFuncOK = false;
                return szRs;
            }
            // The row is looked up only to check that the table and index exist; a bad name or
            // index throws here. The returned string is always empty.
            DataRow dataRow = importDataSet.Tables[LParam[0]].Rows[Convert.ToInt16(LParam[1])];
            return szRs;
        }

        /// <summary>
        /// Obtiene una variable de la tabla
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        string HazGetTableVar(string s)
        {
            string szRs = "";
            string p = EntreParent(s);
            string[] LParam = p.SpecialSplitCSVParam();

            if (LParam.Length < 4)
            {
                UltimaOperFuncOK = false;
                return szRs;
            }

            DataTable dt = (importDataSet.Tables[LParam[0]]);
            if ((dt != null) && (dt.Rows.Count > 0))
            {
                // The row index and column index are converted to Int16, so values above 32767
                // throw an overflow exception.
                DataRow dr = dt.Rows[Convert.ToInt16(LParam[1])];
                int iCol = Convert.ToInt16(LParam[3]);
                szRs = dr[iCol].ToString();
                // Only when the declared type is "bool" is the value lowercased, so the
                // DataTable's "True"/"False" turns into "true"/"false".
                if (LParam[2].ToLower().Trim().Equals("bool"))
                {
                    szRs = szRs.ToLower();
                }
                //El separador de coma no deja meter parentesis asi que los tenemos 
                //que meter en plan barra.(/) (ver donde se construyen las secuencias tipo 10.1/2.3/5/ )
                szRs = szRs.Replace(',', '.');
                szRs = szRs.Replace('(', '/');
                szRs = szRs.Replace(')', '/');
            }
            return szRs;
        }

        /// <summary>
        /// Obtiene una variable a partir de una busqueda en la tabla.
        ///
        /// Si obtenemso mas de un registro a partir de la clave
        /// obtenemos solo la variable del primer registro
        /// de los obtenidos
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        private string HazSearchAndGetTableVar(string s)
        {
            // Plain Split(',') is used here, so a WHERE clause containing a comma breaks the
            // four-parameter layout.
            string[] LParam = EntreParent(s).Split(',');
            string szRs = "";

            if (LParam.Length < 4)
            {
                UltimaOperFuncOK = false;
                return szRs;
            }

            string szTableName = LParam[0].Trim();
            string szFieldName = LParam[1].Trim();
            string szWhere = LParam[2].Trim();
            string szVarType = LParam[3].Trim();

            // The table, field and condition are joined into the SQL text exactly as given, so the
            // condition must be valid SQL for the provider.
            string sz = "SELECT " + szFieldName +
                            " FROM " + szTableName +
                            " WHERE " + szWhere;

            OleDbDataAdapter dataAdapter = new OleDbDataAdapter(sz, MinolioOleDBCon.MinolioOleDBCon);
            dataAdapter.SelectCommand.CommandText = sz;
            dataAdapter.SelectCommand.CommandType = CommandType.Text;
            OleDbDataReader dr = dataAdapter.SelectCommand.ExecuteReader();
            // When no record matches, an empty string is returned. When several match,
            // ReadVarInRecord reads only the first one.
            if (dr.HasRows)
            {
                int columnIndex = dr.GetOrdinal(szFieldName);
                szRs = ReadVarInRecord(ref dr, columnIndex, szVarType);
            }
            dr.Close();
            return szRs;
        }

        /// <summary>
        /// Obtiene un memo de la tabla, fichero imagen bpm
        ///
        /// GetSearchAndMemoToBMPFromTable(SCH_SUB+,BMP, TAG, ‘PLNLO’, PATH_TMP_LOGICAS+’PLNLO’+’.BMP’)'
        ///    
        /// Obtiene las variables fundamentales donde se va a proceder a la importación:
        ///     - Tabla de la que importar
        ///     -  Campo tipo memo BMP de la tabla
        ///     - Clave del registro cuyo BMP se quiere importar
        ///     - y el nombre del fichero donde se quiere copiar el memo
        ///
        ///       COMPRUEBA QUE HA IMPORTADO ALGO EN ESE FICHERO, SI NO DEVUELVE ERROR   
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        private string HazGetMEMOBMPFromTable(string s)
        {
            int BUFFER_SIZE = 64;
            long BytesRecibidos;
            int Posición = 0;
            string szRs = string.Empty;
            byte[] buffer = new byte[BUFFER_SIZE];
            long TamañoTotal = 0;

            string[] LParam = EntreParent(s).Split(',');

            if (LParam.Length < 4)
            {
                UltimaOperFuncOK = false;
                return szRs;
            }

            string szTableName = LParam[0].Trim();
            string szFieldName = LParam[1].Trim();
            string szKeyName = LParam[2].Trim();
            string szFicheroSalida;
            // The output name always ends up with the BMP extension. It is appended only when the
            // parameter does not already contain it, and that check ignores case.
            if (LParam[3].ToLower().Contains(lowerBMPFileDotExtension))
            {
                szFicheroSalida = LParam[3].Trim();
            }
            else
            {
                szFicheroSalida = LParam[3].Trim() + lowerBMPFileDotExtension;
            }

            //ponemos el campo en memo
            string sz = "ALTER TABLE " + szTableName + " ALTER COLUMN " + szFieldName + " MEMO NOCPTRANS";
            OleDbDataAdapter dataAdapter = new OleDbDataAdapter(sz, MinolioOleDBCon.MinolioOleDBCon);
            dataAdapter.SelectCommand.CommandText = sz;
            dataAdapter.SelectCommand.CommandType = CommandType.Text;
            OleDbDataReader dr = dataAdapter.SelectCommand.ExecuteReader();

            //obtenemos el memo
            sz = "SELECT BMP FROM " + szTableName + " WHERE " + szKeyName;
            dataAdapter = new OleDbDataAdapter(sz, MinolioOleDBCon.MinolioOleDBCon);
            dataAdapter.SelectCommand.CommandText = sz;
            dataAdapter.SelectCommand.CommandType = CommandType.Text;
            // SequentialAccess makes GetBytes read the column in increasing offsets only, so
            // Posición must only move forward and the column cannot be read twice for the same
            // row.
            dr = dataAdapter.SelectCommand.ExecuteReader(CommandBehavior.SequentialAccess);
            while (dr.Read())
            {
                try
                {
                    //Leemos los datos del registro en streaming
                    //y lo copiamos a un fichero BMP
                    BytesRecibidos = dr.GetBytes(0, Posición, buffer, 0, BUFFER_SIZE); // logica.bmp
                    // TamañoTotal counts only this first chunk of each row, never the later
                    // chunks. It is tested only for being greater than zero, to decide whether an
                    // image was produced.
                    TamañoTotal += BytesRecibidos;

                    if (BytesRecibidos == 0)
                    {
                        break;
                    }

                    //Copiamos el contenido a un ficheor
                    FileStream FStream = new FileStream(GlobalVariables.LocalAppDataTempFolder + szFicheroSalida, FileMode.OpenOrCreate, FileAccess.Write);
                    BinaryWriter BWriter = new BinaryWriter(FStream);
                    // A full chunk means more data may follow. For example, a 150-byte memo is
                    // read as 64 + 64 + 22: two full writes here, then the 22-byte tail after the
                    // loop.
                    while (BytesRecibidos == BUFFER_SIZE)
                    {
                        BWriter.Write(buffer);
                        BWriter.Flush();
                        Posición += BUFFER_SIZE;
                        BytesRecibidos = Convert.ToInt64(dr.GetBytes(0, Posición, buffer, 0, BUFFER_SIZE));
                    }
                    // Only the bytes actually received are written, because the rest of the buffer
                    // still holds stale bytes from the previous full chunk.
                    BWriter.Write(buffer, 0, (int)BytesRecibidos);
                    BWriter.Flush();
                    BWriter.Close();
                    FStream.Close();
                }
                catch (Exception ex) //Si se produce un error devolvemos el error en vez del id del fichero
                {
                    dr.Close();
                    CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ERROR,
                        CentralConsoleAndErrorManager.ErrorDetails.ALL,
                        "Importar de cfp. Problemas al obtener el bmp de la tabla  \r\n" + ex.Message, null);
                    return "";
                }
            }
            dr.Close();

            //Si hemos copiado datos al fichero, lo copimos a la carpeta de imagenes
            //del proyecto y lo devolvemos para que se cree el fichero
            if ((buffer != null) && (TamañoTotal > 0))
            {
                szRs = CopyImageFile2TempDir(GlobalVariables.LocalAppDataTempFolder + szFicheroSalida);
                szRs = ExtractFilenameFromFullPath(szRs);
                szRs = "image:file:" + szRs;
            }
            return szRs;
        }

        /// <summary>
        /// Establece relaciones entre tablas, SetTablesRelation(nombre, parentTable, ChildTable,{CampoPadre1, CampoPadre2}); 
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        private string HazSetTablesRelation(string s)
        {
            string szRs = "";


            //Comprueba que tenga parentesis, pues necesito extraer
            //el tipo de lo que hay entre ellos
            string p = EntreParent(s);
            // The parenthesis and brace check runs on the whole expression, not on the extracted
            // content, before any positional parsing is attempted.
            if (!CheckParentesisLlaves(s))
            {
                ErrorSintacticoParamFunc = true;
                UltimaOperFuncOK = false;
                return "";
            }

            //Obtene el contenido del parentesis
            p = EntreParent(s);

            try
            {
                // The relation text is split by hand at the first three commas: name, parent
                // table, child table. Everything after the third comma holds the two braced field
                // lists.
                int c1 = p.IndexOf(',');
                int c2 = p.IndexOf(',', (c1 + 1));
                int c3 = p.IndexOf(',', (c2 + 1));
                string c4 = p.Substring(c3 + 1);
                szRs = p.Substring(0, c1).Trim();
                string szParentName = p.Substring(c1 + 1, c2 - c1 - 1).Trim();
                string szChildName = p.Substring(c2 + 1, c3 - c2 - 1).Trim();

                int c4ini = c4.IndexOf('}');
                int c5ini = c4.IndexOf('{', c4ini);
                // The parent field list is taken between the first '{' and the first '}', and the
                // child list from the next '{' to the end with its '}' blanked out. For example,
                // "{A,B},{C,D}" gives "A,B" and "C,D".
                string szFParentName1 = c4.Substring(c4.IndexOf('{', 0) + 1, (c4ini - c4.IndexOf('{', 0) - 1)).Trim();
                string szFParentName2 = c4.Substring(c5ini + 1).Replace('}', ' ').Trim();

                string[] LFieldsParent = TextOperators.ObtArrayStringAPartirDeCSVComillas(szFParentName1);
                string[] LFieldsChild = TextOperators.ObtArrayStringAPartirDeCSVComillas(szFParentName2);
                // definimos la relación
                DataRelation oRelacion = new DataRelation(szRs, LFieldsParent.Select(f => importDataSet.Tables[szParentName].Columns[f]).ToArray(), LFieldsChild.Select(f => importDataSet.Tables[szChildName].Columns[f]).ToArray(), false);
                // la agregamos al DataSet

                if (oRelacion != null)
                {
                    DataRelation[] dat = { oRelacion };
                    importDataSet.Relations.AddRange(dat);
                }
            }
            catch (Exception ex)
            {
                AñadeAListaAvisosDeveloper("HazSetTablesRelation" + ex.Message + " . Expresion : " + p, ERROR,
                    CurrentBuildElement.Linea);
                UltimaOperFuncOK = false;
                return "FAIL";
            }

            return szRs;
        }

        /// <summary>
        ///  Obtiene una variable a partir de una busqueda en la tabla.
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        private string HazSearchAndGetVarFromDS(string s)
        {
            string[] LParam = EntreParent(s).Split(',');
            string szRs = "";

            if (LParam.Length < 5)
            {
                UltimaOperFuncOK = false;
                return szRs;
            }

            string sTableName = ObtValor(LParam[0].Trim());
            string sFieldData = ObtValor(LParam[1].Trim());
            string sFieldCompare = ObtValor(LParam[2].Trim());
            string sClaveComparar = ObtValor(LParam[3].Trim());
            string sDefaultValue = ObtValor(LParam[4].Trim());
            string sFieldCompareValue = string.Empty;

            // The table lookup uses the raw parameter, not the ObtValor result sTableName, so the
            // table name must appear literally in the call.
            DataTable dt = importDataSet.Tables[LParam[0]];
            if ((dt != null) && (dt.Rows.Count > 0))
            {
                foreach (DataRow row in dt.Rows)
                {
                    // Field<Int32> requires the compare column to be a non-null integer. Otherwise
                    // it throws, and nothing here catches that.
                    var x = row.Field<Int32>(sFieldCompare);
                    var varX = x.ToString();
                    sFieldCompareValue = varX;
                    if (!string.IsNullOrEmpty(varX))
                    {
                        if (sFieldCompareValue == sClaveComparar)
                        {
                            szRs = row.Field<string>(sFieldData).ToString().Trim();
                            // This checks the third parameter (the compare field name) for "bool",
                            // and only then lowercases the result.
                            if (LParam[2].ToLower().Trim().Equals("bool"))
                            {
                                szRs = szRs.ToLower();
                            }
                            //El separador de coma no deja meter parentesis asi que los tenemos 
                            //que meter en plan barra.(/) (ver donde se construyen las secuencias tipo 10.1/2.3/5/ )
                            szRs = szRs.Replace(',', '.');
                            szRs = szRs.Replace('(', '/');
                            szRs = szRs.Replace(')', '/');
                            return szRs;
                        }
                    }
                }
            }
            // If no row matches, the default-value parameter is returned.
            return sDefaultValue;
        }
        #endregion

        #region FUNCIONES AUXILIARES PARA EL ACONDICIONAMIENTO DE LA CONFIGURACION, Y LA CREACION DE DBASE ARCHIVOS (MYETEISTEAMS Y EQUIPOS.DB Y .CFG)

        /// <summary>
        /// Tomamos nota de todas las setting de la 61850 que se utilizan en la logica. Si se utilizan en mas de un nodo
        /// se crearan settings nuevas.con nuevos tag y dmmy y se añadiran a la seccion 61850. Además, se anotara en el resource, las dependencias con el nodo.
        /// </summary>
        public string HazAddSettingIn61850ToDicco(string stringWithParameters)
        {
            stringWithParameters = EntreParent(stringWithParameters);
            string[] parametersArray = stringWithParameters.SpecialSplitCSVParam();
            // Obtain the tag of the setting
            string settingName = ObtValor(parametersArray[0].Trim());
            //Obtain the element (setting)
            IICFElement iselement = GetIICFElementFromString(parametersArray[1].Trim(), IED_compilandose);

            if (iselement != null)
            {
                string referenceToElement = DataOperators.GetReferenceToElement(iselement as DataUnit, IED_compilandose);
                CFPConfigAdapter.AddToSettingsUsedIn61850Dicco(settingName, referenceToElement, IED_compilandose);
                return RESULT_OK;
            }
            else
            {
                return RESULT_FAIL;
            }
        }

        public string HazAdaptconfiguration()
        {
            CFPConfigAdapter.ReassignSettingsUsedInDifferentNodes(null);
            return RESULT_OK;
        }

        /// <summary>
        /// Se crea el contenido de un archivo tipo MyTeisteams de cfps. Este fichero se escribe secuencialmente a través de la función HazWriteToStringWriter();
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        private string HazInitializeDbaseAndEquipo(string s)
        {
            s = EntreParent(s);
            //Se crea un fichero tipo MyTeisteams
            StringWriter swDbase = new StringWriter();
            //Se crea un fichero que contendrá el contenido final para el archivo Equipo.db
            StringWriter swEquipo = new StringWriter();

            //Se crea el diccionario con los archivos
            AddNewStringWriterDicco("ListFiles");
            //Se habre una entrada dentro del diccionario para este fichero.
            AddNewElementToStringWriterDicco("ListFiles", "dbase", swDbase);
            // Both writers are registered under "ListFiles" with the keys "dbase" and "equipos",
            // which HazWriteDBData looks up by those exact names.
            AddNewElementToStringWriterDicco("ListFiles", "equipos", swEquipo);
            return "OK";
        }

        /// <summary>
        /// Convoca a las funciones que se encargan de escribir la información secuencial referente a los cfp en el fichero MyTeisteams.
        /// NO se indican rutas pues copilador se encargará de engancharlo en el camino que le indique este, directamente en el final output theue.
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        private string HazWriteToStringWriter(string s)
        {
            s = EntreParent(s);
            string[] LParam = s.SpecialSplitCSVParam();
            // Parameter order is text, dictionary, key. The text is written as a new line in the
            // writer registered under that dictionary and key.
            GetValueFromStringWriterDicco(LParam[1].Trim(), LParam[2].Trim()).WriteLine(LParam[0]);
            return "OK";
        }

        /// <summary>
        /// Escribe el contenido de un StringWriter en un fichero de la ruta de salida.
        /// </summary>
        /// <param name="s"></param>
        private string HazFromStringWriterToFile(string s)
        {
            s = EntreParent(s);
            string[] LParam = s.SpecialSplitCSVParam();
            //Se carga el fichero de anteriormente guardado en memoria
            StringWriter swFinal = GetValueFromStringWriterDicco(LParam[0].Trim(), LParam[1].Trim());
            // Crear el directorio si está vacio
            CreateDirectoryIfNotExist(RutaSalidaCFG, LParam[2].Trim());
            //Se escribe ese fichero
            File.WriteAllText(RutaSalidaCFG+@"\"+LParam[2].Trim(), swFinal.ToString(), Encoding.GetEncoding(1252));
            swFinal.Close();
            swFinal.Dispose();
            return "OK";
        }

        /// <summary>
        /// Escribe los datos del IED indicado en los ficheros dbase y equipos.
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        private string HazWriteDBData(string s)
        {
            s = EntreParent(s);
            string[] LParam = s.SpecialSplitCSVParam();
            LParam[0] = LParam[0].Trim();
            LParam[1] = LParam[1].Trim();
            string tag = ObtValor(LParam[0]);
            string ch = ObtValor(LParam[1]);
            // The flag is the inverse of the second parameter. Only the literal "false" selects
            // lookup by IED item and counts the port as found.
            bool isPortFoundInIED;
            if (ch == "false")
            {
                isPortFoundInIED = true;
            }
            else
            {
                isPortFoundInIED = false;
            }

            //Se obtiene el stringwriter para crear el fichero teisteams
            StringWriter swTs = GetValueFromStringWriterDicco("ListFiles", "dbase");
            //Se obtiene el stringwriter para crear el fichero equipo
            StringWriter swDb = GetValueFromStringWriterDicco("ListFiles", "equipos");

            DataUnit IEDrefsGroups = DataOperators.GetReferencedElement("%$.References.IEDRefGrp.IEDs.IEDGrp%", IED_compilandose, false, true);
            DataUnit IedSubDataBase = DataOperators.GetReferencedElement("%$.Resources.SubstDataBase.SubstDigSig.SubstSingleDig%", IED_compilandose, false, true);
            Item iedItem = null;
            // The IED item is only searched when the flag is "false". Otherwise it stays null and
            // the writer works from the substation resources alone.
            if (ch == "false")
            {
                iedItem = IEDrefsGroups.getAllChildren.OfType<Item>().
                    SingleOrDefault(
                        (Item it) => it.Attributes.SingleOrDefault((Attrib at) => at.Id == "IED_name").Value.ToString().Trim() == tag);
            }
            DataUnit Res_SUBSTDigCmds = DataOperators.GetReferencedElement("%$.Resources.SubstDataBase.SubstDigCmds.SubstDigCmdsResGrp%", IED_compilandose, false, true);
            DataUnit Res_SubstISSs = DataOperators.GetReferencedElement("%$.Resources.SubstDataBase.SubstISSs.SubstISSs%", IED_compilandose, false, true);
            DataUnit Res_SubstISMs = DataOperators.GetReferencedElement("%$.Resources.SubstDataBase.SubstISMs.SubstISMs%", IED_compilandose, false, true);
            DataUnit Res_SubstMEAs = DataOperators.GetReferencedElement("%$.Resources.SubstDataBase.SubstMEAs.SubstMEAs%", IED_compilandose, false, true);
            DataUnit Res_SubstDigCounters = DataOperators.GetReferencedElement("%$.Resources.SubstDataBase.SubstDigCounters.SubstDigCounters%", IED_compilandose, false, true);

            // Each resource group is matched by tag with SingleOrDefault, so duplicate tags throw
            // and missing ones pass null to the writer.
            DataUnit iedSubstDataBase = IedSubDataBase.getAllChildren.SingleOrDefault((DataUnit rs) => rs.Tag == tag.Trim());
            DataUnit iedDigCmds = Res_SUBSTDigCmds.getAllChildren.SingleOrDefault((DataUnit rs) => rs.Tag == tag.Trim());
            DataUnit iedSubstISSs = Res_SubstISSs.getAllChildren.SingleOrDefault((DataUnit rs) => rs.Tag == tag.Trim());
            DataUnit iedSubstISMs = Res_SubstISMs.getAllChildren.SingleOrDefault((DataUnit rs) => rs.Tag == tag.Trim());
            DataUnit iedSubsMeas = Res_SubstMEAs.getAllChildren.SingleOrDefault((DataUnit rs) => rs.Tag == tag.Trim());
            DataUnit ied_iedSubstDigCounter = Res_SubstDigCounters.getAllChildren.SingleOrDefault((DataUnit rs) => rs.Tag == tag.Trim());
            if (!WritePhysIEDData(ref swTs, ref swDb, iedItem, iedSubstDataBase, iedDigCmds, iedSubstISSs,
                    iedSubstISMs, iedSubsMeas, ied_iedSubstDigCounter, isPortFoundInIED))

            {
                string numIed = string.Empty;
                if (iedItem != null)
                {
                    numIed = DataOperators.GetAttribByName_FromItem(iedItem, "IED_id").Value.ToString();
                }
                else
                {
                    numIed = iedSubstDataBase.Id;
                }

                AñadeAvisoUsuario(UITextLookupConverter.Traduccion("NoPortAssignedToIED") + " num IED : " + numIed, "ERROR");
                return RESULT_FAIL;
            }
            return "OK";
        }
        #endregion
    }
}
