using System.Windows;
using Cymemex.Common.ICFDataManager.Models;

namespace CYMEMEX.DrameNia.Editor
{
    //es una estructura de datos para guardar un elemDibujo,un conector incial(posIni) a ese elemDibujo(posIni= inic-Norte|inic-sur..)
    //así como su conector final (posFin= fin-Norte|fin-Sur ...). Además almacena los índices correspondientes a ese inic-fin-(N-S-..) en el elementoBaseDibujo
    //Los atributos se pondrán como públicos y no se definirán las correspondientes propiedades ya que 
    //esa clase no es más que un contenedor de datos y no se extenderá a nadie
    public class ConectorInicFin
    {
        /// <summary>
        /// Drawing element whose start and end connectors are recorded.
        /// </summary>
        public ElemDibujo _ed;
        public nsew _n_s_e_w_inic;
        /// <summary>
        /// Index of the start connector within the element's connectors for that side.
        /// </summary>
        public int _ind_n_s_e_w_inic;
        public nsew _n_s_e_w_fin;
        /// <summary>
        /// Index of the end connector within the element's connectors for that side.
        /// </summary>
        public int _ind_n_s_e_w_fin;

        //inicialización de constructor con todos los atributos
        public ConectorInicFin(ElemDibujo ed, nsew n_s_e_w_inic, int ind_n_s_e_w_inic, nsew n_s_e_w_fin, int ind_n_s_e_w_fin)
        {
            _ed = ed;
            _n_s_e_w_inic = n_s_e_w_inic;
            _ind_n_s_e_w_inic = ind_n_s_e_w_inic;
            _n_s_e_w_fin = n_s_e_w_fin;
            _ind_n_s_e_w_fin = ind_n_s_e_w_fin;
        }
    }
}
