using Resto.Front.Api;
using Resto.Front.Api.Editors;

namespace Plugin.ObneDex.App.Extensions
{
    public static class EditSessionExtensions
    {
        /// <summary>
        /// Метод для подтверждения (сохранения) данных в сеанса редактирования
        /// </summary>
        /// <param name="editSession">Сеанс редактирования</param>
        /// <param name="operationService">Сервис операций</param>
        public static ISubmittedEntities SubmitChanges(this IEditSession editSession,
            IOperationService operationService = null)
        {
            // Without a service argument, the plugin-wide operations are used. Changes are always
            // submitted with the plugin credentials.
            var service = operationService ?? PluginContext.Operations;
            return service.SubmitChanges(PluginContext.Credentials, editSession);
        }
    }
}
