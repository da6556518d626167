/*
 * Soft-deletes a primitiva named by id in a JSON body, together with its node-type item and its
 * parameters. It returns the marked primitiva, or an ErrorResult coded DO_DELETE. Rows are never
 * removed; each gets fechaEliminacion set to the current local time. Each SaveChanges call writes
 * on its own, with no transaction, so an exception partway returns the error while the marks
 * already saved stay stored.
 */
using System;
using System.Linq;
using System.Text.Json;
using Primitiva.Model;
using Microsoft.EntityFrameworkCore;
using Primitiva.ModelPrimitiva;
using Primitiva.Cache;

namespace Primitiva.BusinessLogicPrimitiva
{
    public class DO_DELETE : IPrimitiva
    {
        public object Execute(Primitiva.Model.DBContext dbContext, ICache cache, Primitiva.ModelPrimitiva.Header header, string body)
        {
            var result = new ErrorResult { ErrorCode = "DO_DELETE", ErrorMessage = "No se encuentra la primitiva a borrar" };
            object o = result;
            try
            {
                var primitiva = JsonSerializer.Deserialize<Primitiva.Model.Primitiva>(body);
                // Here id must be nonzero, the reverse of the create check. Only the id of the
                // body is read.
                if (primitiva != null && primitiva.id != 0)
                {
                    var anterior = dbContext.general_primitivas.FirstOrDefault(r => r.id.Equals(primitiva.id));
                    if (anterior != null)
                    {
                        anterior.fechaModificacion = DateTime.Now;
                        anterior.fechaEliminacion = DateTime.Now;
                        dbContext.Entry(anterior).State = EntityState.Modified;
                        dbContext.SaveChanges();
                        // Only the first item whose idPrimitiva matches is marked. DO_UPDATE later
                        // clears this mark when it finds the same item.
                        var tipoNodoItem = dbContext.general_tiposnodos_items.FirstOrDefault(tni => tni.idPrimitiva.Equals(anterior.id));
                        if(tipoNodoItem!=null)
                        {
                            tipoNodoItem.fechaEliminacion = DateTime.Now;
                            dbContext.Entry(tipoNodoItem).State = EntityState.Modified;
                            dbContext.SaveChanges();
                        }
                        // There is no filter on fechaEliminacion, so parameters deleted earlier
                        // get their dates overwritten with the current time.
                        var primPars = dbContext.general_primitivas_parametros.Where(pp => pp.idPrimitiva.Equals(anterior.id)).ToList();
                        foreach (var primPar in primPars)
                        {
                            primPar.fechaModificacion = DateTime.Now;
                            primPar.fechaEliminacion = DateTime.Now;
                            dbContext.Entry(primPar).State = EntityState.Modified;
                            dbContext.SaveChanges();
                        }
                        o = anterior;
                    }
                    else
                    {
                        result.ErrorMessage = "la primitiva a eliminar no existe";
                        return result;
                    }
                }
                else
                {
                    result.ErrorMessage = "el objeto primitiva es nulo o su id es cero";
                    return result;
                }
            }
            catch (Exception e)
            {
                result.ErrorMessage = e.Message;
                return result;
            }
            return o;
        }
    }
}
