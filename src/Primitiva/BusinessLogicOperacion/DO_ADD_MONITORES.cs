using System;
using Primitiva.Cache;
using Primitiva.ModelPrimitiva;
using Primitiva.Model;
using System.Text.Json;
using System.Text.Encodings.Web;

namespace Primitiva.BusinessLogicOperacion
{
    public class DO_ADD_MONITORES : IPrimitiva
    {
        public object Execute(DBContext dbContext, ICache cache, Header header, string body)
        {
            var errorResult = new ErrorResult() { ErrorMessage = "No se puede agregar el monitor", ErrorCode = "DO_ADD_MONITORES" };
            object result = errorResult;
            try
            {
                var provisional = JsonSerializer.Deserialize<OperacionMonitor>(body);
                if (provisional != null && provisional.id == 0)
                {
                    provisional.fechaCreacion = DateTime.Now;
                    provisional.fechaEliminacion = null;
                    //Se asegura que la frecuencia de los monitoreos sea de mínimo de 1 segundo
                    provisional.frecuenciaMilisegundos = provisional.frecuenciaMilisegundos < 1000 ? 1000 : provisional.frecuenciaMilisegundos;
                    dbContext.operaciones_monitores.Add(provisional);
                    dbContext.SaveChanges();
                    dbContext.Entry(provisional).Reload();

                    if (header.expirationMilliseconds != 0)
                    {
                        cache.Set(
                            header.primitive + '_' + header.transactionId,
                            provisional.Clone(),
                            TimeSpan.FromMilliseconds(header.expirationMilliseconds));
                    }

                    result = provisional;

                }
                else
                {
                    errorResult.ErrorMessage = "el objeto monitor es nulo o su id no es cero";
                    result = errorResult;
                }

            }
            catch (Exception e)
            {
                errorResult.ErrorMessage = e.Message;
                result = errorResult;
            }
            return result;
        }
    }
}
