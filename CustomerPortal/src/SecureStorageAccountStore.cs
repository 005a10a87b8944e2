using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xamarin.Auth;
using Xamarin.Essentials;

namespace CustomerPortal
{
    /// <summary>
    /// Keeps the accounts of a service in the phone's secure storage, as JSON under the service name.
    /// </summary>
    public static class SecureStorageAccountStore
    {
        public static async Task<List<Account>> FindAccountsForServiceAsync(string serviceId)
        {
            var json = await SecureStorage.GetAsync(serviceId);
            return json == null ? new List<Account>() : JsonConvert.DeserializeObject<List<Account>>(json);
        }

        public static async Task SaveAsync(Account account, string serviceId)
        {
            var accounts = await FindAccountsForServiceAsync(serviceId);
            accounts.RemoveAll(a => a.Username == account.Username);
            accounts.Insert(0, account);
            await SecureStorage.SetAsync(serviceId, JsonConvert.SerializeObject(accounts));
        }
    }
}
