/*
 * Keeps AnyFigure elements in a two-level catalogue: classes matched by ClassName, each holding
 * groups matched by group ID. AddElement2Catalog creates a missing class or group on demand and
 * then appends the element to that group.
 */
using System.Collections.Generic;

namespace Cymemex.Common.ResourceLibrary.SVG
{
    public class Catalog
    {
        List<ClasesDeElementos> _CatalogoDeClases;
        public List<ClasesDeElementos> CatalogoDeClases
        {
            get
            {
                return _CatalogoDeClases;
            }
        }
        /// <summary>
        /// True whenever the list is empty, including right after Clear.
        /// </summary>
        public bool IsNotInitialized
        {
            get
            {
                if (_CatalogoDeClases.Count == 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }


        public Catalog()
        {
            _CatalogoDeClases = new List<ClasesDeElementos>();
        }

        public void Clear()
        {
            _CatalogoDeClases.Clear();
        }
        /// <summary>
        /// Linear search with case-sensitive string equality. Returns the first matching position,
        /// or -1 when no class matches.
        /// </summary>
        public int GetIdxClase(string ClassID)
        {
            int idx = 0;

            for (idx = 0; idx < _CatalogoDeClases.Count; idx++)
            {
                if (_CatalogoDeClases[idx].ClassName == ClassID)
                {
                    return idx;
                }
            }
            return -1;
        }
        /// <summary>
        /// For a newly created class, igrp stays -1, so a new group is made for it. The method
        /// returns true on every path that completes.
        /// </summary>
        public bool AddElement2Catalog(string ClassID, string GroupID, AnyFigure Elemento)
        {
            int iclass = -1, igrp = -1;

            iclass = GetIdxClase(ClassID);

            if (iclass == -1)
            {
                ClasesDeElementos _ClaseElementos = new ClasesDeElementos(ClassID);


                _CatalogoDeClases.Add(_ClaseElementos);
                iclass = _CatalogoDeClases.Count - 1;
            }
            else
            {
                igrp = _CatalogoDeClases[iclass].GetGroupIdx(GroupID);
            }

            if (igrp == -1)
            {
                GruposDeFiguras _Grupo = new GruposDeFiguras(GroupID);


                _CatalogoDeClases[iclass].ListaDeGrupos.Add(_Grupo);
                igrp = _CatalogoDeClases[iclass].ListaDeGrupos.Count - 1;
            }
            _CatalogoDeClases[iclass].ListaDeGrupos[igrp].AddElement(Elemento);

            return true;
        }
        

    }
}
