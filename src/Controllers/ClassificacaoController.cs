/*
 * Serves inventory classifications and functional classifications as JSON. GetCl makes one pass
 * over the loaded classifications. It records the first designation seen for each class and for
 * each type within a class, and uses them to prefix the display text of deeper entries. The
 * functional classification depends on the configured NIF and on a year. The inventory-based route
 * derives that year from the inventory's date and then delegates to the year-based method.
 */
using Dradetix.Helpers;
using Dradetix.Models;
using InvDAL.DAL;
using Nancy;
using System;
using System.Collections.Generic;

namespace Dradetix.Controllers
{
    public class ClassificacaoController : SecureNancyModule
    {
        public ClassificacaoController()
        {
            Get["api/classificacao"] = x =>
            {
                List<CClassificacao> lista = GetCl();

                return Response.AsJson(lista, HttpStatusCode.OK);
            };

            Get["api/classificacao/{id}"] = x =>
            {
                return Response.AsJson(GetClId((int)x.id), HttpStatusCode.OK);
            };

            Get["api/classificacao/funcional/idInv/{id}"] = x =>
            {
                int idInv = x.id;

                return Response.AsJson(GetClassificacaoFuncionalInv(idInv), HttpStatusCode.OK);
            };

            Get["api/classificacao/funcional/ano/{ano}"] = x =>
            {
                int idAno = x.ano;

                return Response.AsJson(GetClassificacaoFuncional(idAno), HttpStatusCode.OK);
            };
        }

        /// <summary>
        /// The recorded class or type text is taken from the first row with that key, in list
        /// order. Rows whose Tipo is "0" or "00" only feed these caches and are not returned.
        /// </summary>
        public List<CClassificacao> GetCl()
        {
            List<CClassificacao> lista = new List<CClassificacao>();
            InventarioService service = new InventarioService();

            I_ClassificacaoInventarioCollection listaInv = service.CarregaClassificacaoInventario();
            Dictionary<string, string> SecCatModBF = new Dictionary<string, string>();
            Dictionary<string, string> CatModBF = new Dictionary<string, string>();
            foreach (I_ClassificacaoInventario c in listaInv.GetList())
            {
                if (!SecCatModBF.ContainsKey(c.Classe))
                {
                    SecCatModBF.Add(c.Classe, c.Designacao);
                }
                // The type key joins Tipo and Classe with a space; for example, Tipo "02" in
                // Classe "01" gives "02 01", so the same type in different classes stays separate.
                string chaveTipo = c.Tipo + " " + c.Classe;
                if (!CatModBF.ContainsKey(chaveTipo))
                {
                    CatModBF.Add(chaveTipo, c.Designacao);
                }

                if (c.Tipo != "0" && c.Tipo != "00")
                {
                    CClassificacao cls = new CClassificacao(c);

                    // Example: Classe "01", Tipo "02", Bem "03", class text A, type text B and own
                    // designation D give "01.02.03 - A B D". With Bem "00", the type text is left
                    // out: "01.02.00 - A D".
                    if (c.Bem != "0" && c.Bem != "00")
                    {
                        cls.DescricaoFinal = c.Classe + "." + c.Tipo + "." + c.Bem + " - " + SecCatModBF[c.Classe] + " " + CatModBF[chaveTipo] + " " + c.Designacao;
                    }
                    else
                    {
                        cls.DescricaoFinal = c.Classe + "." + c.Tipo + "." + c.Bem + " - " + SecCatModBF[c.Classe] + " " + c.Designacao;
                    }

                    // Classificacao always holds the short form, with only the row's own
                    // designation.
                    cls.Classificacao = c.Classe + "." + c.Tipo + "." + c.Bem + " - " + c.Designacao;

                    lista.Add(cls);
                }
            }

            return lista;
        }

        public CClassificacao GetClId(int id)
        {
            InventarioService service = new InventarioService();
            I_ClassificacaoInventario ci = service.CarregaClassificacao(id);

            return new CClassificacao(ci);
        }

        public List<ClFuncional> GetClassificacaoFuncional(int ano)
        {
            List<ClFuncional> lista = new List<ClFuncional>();

            InventarioService s_Inv = new InventarioService();
            I_Configuracao conf = s_Inv.DaConfiguracao();

            // When the configured NIF equals this value, one fixed entry is returned whatever the
            // year. Otherwise the year chooses between two entries, and 2021 or later gets
            // "0.9.5".
            if (conf.NIF == "600084035")
            {
                lista.Add(new ClFuncional("1013", "Ajuda económica externa"));
            }
            else
            {
                if (ano >= 2021)
                {
                    lista.Add(new ClFuncional("0.9.5", "Ensino não definido por níveis"));
                }
                else
                {
                    lista.Add(new ClFuncional("2.1.3", "Estabelecimentos de ensino não superior"));
                }
            }

            return lista;
        }

        /// <summary>
        /// An id of 0, or an id whose record IsNew, falls back to the current year; otherwise the
        /// inventory's date supplies the year. For example, an inventory dated 2019 gets "2.1.3"
        /// unless the NIF branch applies.
        /// </summary>
        public List<ClFuncional> GetClassificacaoFuncionalInv(int idInv)
        {
            List<ClFuncional> lista = new List<ClFuncional>();
            int anoInv = DateTime.Today.Year;

            if (idInv != 0)
            {
                I_Inventario inv = new I_Inventario(idInv);

                if (!inv.IsNew)
                {
                    anoInv = inv.Data.Year;
                }
            }

            return GetClassificacaoFuncional(anoInv);
        }
    }
}
