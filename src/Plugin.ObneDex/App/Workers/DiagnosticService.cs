/*
 * Runs five checks on the plugin settings and the host. Each check yields a DiagnosticDto with a
 * fixed Id, and a SourceList keeps the latest result for each Id; views observe that list through
 * Connect. After Start the checks repeat every ten minutes. They also run once each time the
 * configuration service publishes a new config, after the client is fetched again from the kernel.
 * When any result is an error, a modal diagnostic window opens unless one is already showing. Stop
 * and Dispose cancel the loop and clear the results.
 */
using DynamicData;
using Plugin.ObneDex.App.Interfaces;
using Plugin.ObneDex.App.Wpf.Model;
using Plugin.ObneDex.App.Wpf.View;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Windows;
using System.Threading.Tasks;
using Clients.MtsPremium.Interfaces;
using Plugin.Extension;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Serilog;
using Ninject;

namespace Plugin.ObneDex.App.Workers
{
    public class DiagnosticService : IDiagnosticService, IDisposable
    {
        private readonly IConfigurationService _configurationService;
        private IPremiumClient _premiumClient;
        private IMtsConfig _mtsConfig;

        private bool disposedValue;
        private bool IsShowWindowDiagnostic = false;

        private readonly SourceList<DiagnosticDto> _diagnosticsInfo = new SourceList<DiagnosticDto>();
        private readonly CancellationTokenSource cancellationToken = new CancellationTokenSource();

        public DiagnosticService(IConfigurationService configurationService, IPremiumClient premiumClient)
        {
            this._configurationService = configurationService;
            this._premiumClient = premiumClient;
            // The config is read up front so the checks have settings before anything is
            // published.
            this._mtsConfig = _configurationService.GetMtsConfig();

            // Null configs are skipped. Each published config replaces the stored one and the
            // client, so the following checks use the new settings.
            _configurationService.MtsConfigObserver.Where(q => q != null).Subscribe(conf =>
            {
                this._mtsConfig = conf;
                this._premiumClient = PluginContext.Kernel.Get<IPremiumClient>();

                // The checks run off the publishing thread. None of the Check methods awaits
                // anything, so they run in order inside this task.
                Task.Run(() =>
                {
                    CheckAccessTokenMtsPremium();
                    CheckSettingPaymentType();
                    CheckSettingDiscount();
                    CheckSettingAccount();
                    CheckAccessMtsPremium();

                    if (this._diagnosticsInfo.Items.Any(q => q.IsError))
                    {
                        Task.Run(() => this.ShowInformation());
                    }
                });
            });
        }

        #region diagnost
        private async Task DiagnosticInformationCheck(CancellationToken token)
        {
            // The token is tested only here, and the sleep below blocks the thread for ten
            // minutes, so a cancel takes effect at the next pass.
            while (!token.IsCancellationRequested)
            {
                await this.CheckAccessTokenMtsPremium();
                await this.CheckSettingPaymentType();
                await this.CheckSettingDiscount();
                await this.CheckSettingAccount();
                await this.CheckAccessMtsPremium();

                if (this._diagnosticsInfo.Items.Any(q => q.IsError))
                {
                    // The window is opened without waiting, so the loop keeps going while the
                    // dialog is up.
                    Task.Run(() => this.ShowInformation());
                }

                Thread.Sleep(TimeSpan.FromMinutes(10));
            }
        }

        private async Task CheckAccessTokenMtsPremium()
        {
            // A token that is empty or exactly "0" counts as missing.
            var result = string.IsNullOrEmpty(_mtsConfig.AuthorizationToken) || _mtsConfig.AuthorizationToken == "0";

            var data = new DiagnosticDto()
            {
                Id = 1,
                Name = "Доступность токена МТС Pass",
                IsError = result,
                Description = result ? "Токен МТС Pass некорректен либо отсутствует. Проверьте настройки плагина" : string.Empty
            };
            this.AddInformation(data);
        }

        private async Task CheckSettingPaymentType()
        {
            List<string> paymentKeys = new List<string>();
            // The required keys are lowercased to match the lowercased keys gathered below, which
            // makes the comparison case-insensitive.
            List<string> namePayments = new List<string>() { Consts.MtsPremiumGiftSystemKey.ToLower(), Consts.MtsPremiumDiscountSystemKey.ToLower() };

            PluginContext.Operations.GetPaymentTypes().ToList().ForEach(type =>
            {
                var paymentKey = PluginContext.Operations.GetPaymentSystemKey(type);
                // Payment types with no system key are ignored.
                if (!string.IsNullOrEmpty(paymentKey))
                {
                    paymentKeys.Add(paymentKey.ToLower());
                }
            });

            // Example: if only the gift key is found among the payment keys, differnces holds just
            // the discount key and the check reports it as an error.
            var differnces = namePayments.Where(q => paymentKeys.Contains(q) == false).ToArray();

            var data = new DiagnosticDto()
            {
                Id = 2,
                Name = "Настройка типов оплаты",
                IsError = (differnces?.Length ?? 0) != 0,
                Description = (differnces?.Length ?? 0) != 0 ? $"Типы оплат: {string.Join(",", differnces)}, не найдены или не активны" : string.Empty
            };
            this.AddInformation(data);
        }

        private async Task CheckSettingDiscount()
        {
            var activeDiscounts = PluginContext.Operations.GetDiscountTypes().Where(q => q.IsActive).ToList();

            // Collects the configured discount names that match no active discount name, ignoring
            // case.
            var differnces = Consts.NameDiscounts.Select(s => s.Value).Where(q => !activeDiscounts.Select(s => s.Name.ToLower()).Contains(q.ToLower())).ToArray();

            var data = new DiagnosticDto()
            {
                Id = 3,
                Name = "Настройки акций в iikoOffice",
                IsError = differnces?.Length == Consts.NameDiscounts.Count,
                Description = (differnces?.Any() ?? false) ? $"Скидки: {string.Join(",", differnces)}, не найдены или не активны" : string.Empty
            };
            this.AddInformation(data);
        }

        private async Task CheckSettingAccount()
        {
            // A location Id that is empty or exactly "0" counts as missing.
            var result = string.IsNullOrEmpty(_mtsConfig.LocationId) || _mtsConfig.LocationId == "0";

            var data = new DiagnosticDto()
            {
                Id = 4,
                Name = "Настройки Id локации для плагина",
                IsError = result,
                Description = result ? "Идентификатор локации МТС Pass некорректен либо отсутствует. Проверьте настройки плагина" : string.Empty
            };
            this.AddInformation(data);
        }

        private async Task CheckAccessMtsPremium()
        {
            var resultDiagnistic = new DiagnosticDto() { Id = 5, Name = "Доступность хоста МТС Pass" };

            try
            {
                // Null Data is thrown into the catch below, so it is reported the same way as an
                // unreachable host.
                var result = this._premiumClient.GetLocationData(this._mtsConfig.LocationId).Data ?? throw new NullReferenceException("Не удалось получить данные о точке");

                // A response that arrives with an empty Address still counts as an error.
                resultDiagnistic.IsError = string.IsNullOrEmpty(result.Address);
                resultDiagnistic.Description = string.IsNullOrEmpty(result.Address) ? $"[{DateTime.Now}] Хост МТС Pass не доступен, либо не корректные настройки доступа" : string.Empty;
            }
            catch (Exception e)
            {
                Log.Error(e, "При попытке получить данные от МТС Pass произошел сбой: {0}", e.Message);
                resultDiagnistic.IsError = true;
                resultDiagnistic.Description = $"[{DateTime.Now}] Хост МТС Pass не доступен, либо не корректные настройки доступа";
            }

            this.AddInformation(resultDiagnistic);
        }
        #endregion

        private void AddInformation(DiagnosticDto data)
        {
            // Changes go through the dispatcher thread, so results from background tasks are
            // applied one at a time. Replacing by Id keeps one entry per check, which caps the
            // list at five entries.
            Application.Current.Dispatcher.Invoke(() =>
            {
                var correctData = this._diagnosticsInfo.Items.FirstOrDefault(q => q.Id == data.Id);
                if (correctData != null)
                {
                    this._diagnosticsInfo.Replace(correctData, data);
                    return;
                }

                this._diagnosticsInfo.Add(data);
            });
        }

        public IObservable<IChangeSet<DiagnosticDto>> Connect()
        {
            return this._diagnosticsInfo.Connect();
        }

        public void Start()
        {
            // The loop runs on the thread pool, and the shared token source stops it at its next
            // check.
            Task.Run(() =>
            {
                this.DiagnosticInformationCheck(cancellationToken.Token);
            }, cancellationToken.Token);
        }

        public void Stop()
        {
            this.cancellationToken.Cancel();
            // Clearing emits a removal change set to Connect subscribers, which empties any bound
            // view.
            this._diagnosticsInfo.Clear();
        }

        public async Task ShowInformation()
        {
            // The flag is true only while the dialog is open, because it is flipped on before
            // ShowDialog and back after it on the dispatcher thread.
            if (!this.IsShowWindowDiagnostic)
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    var window = new DiagnosticView();
                    this.IsShowWindowDiagnostic = !this.IsShowWindowDiagnostic;
                    window.ShowDialog();
                    this.IsShowWindowDiagnostic = !this.IsShowWindowDiagnostic;
                });
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            // disposedValue makes Stop run once, whether disposal comes from Dispose or from the
            // finalizer.
            if (!this.disposedValue)
            {
                Stop();

                this.disposedValue = true;
            }
        }

        ~DiagnosticService()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            // Disposal already ran Stop, so the finalizer is suppressed.
            GC.SuppressFinalize(this);
        }
    }
}
