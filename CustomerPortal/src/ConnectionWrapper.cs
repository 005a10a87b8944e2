/*
 * Sends HTTP requests to a backend and turns each response into a string or a bool, showing alerts
 * on an optional page and logging failures. Every public call goes through MakeRequest. It checks
 * connectivity, puts the token into the URL and sends a GET or POST with a Basic authorization
 * header taken from app resources. It then maps status codes to alerts and a null return. GetData
 * and the string PostData return the response body, while the bool PostData accepts a bare "OK" or
 * reads a Result. The token is cached in a static field shared by all requests.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using CustomerPortal.Models;
using Newtonsoft.Json;
using Plugin.Connectivity;
using Xamarin.Forms;

namespace CustomerPortal
{
	public class ConnectionWrapper
	{
		private static string _token;
		/// <summary>
		/// Built fresh on each read: the "authentication" resource is UTF-8 encoded, then Base64
		/// encoded, and sent under the Basic scheme.
		/// </summary>
		static System.Net.Http.Headers.AuthenticationHeaderValue Authorization
		{
			get
			{
				return new System.Net.Http.Headers.AuthenticationHeaderValue("Basic", Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(Application.Current.Resources["authentication"].ToString())));
			}
		}
		/// <summary>
		/// Loaded from the "token" resource on the first read while null. Setting a value replaces
		/// it for later requests, and setting null makes the next read reload it from resources.
		/// </summary>
		public static string Token
		{
			get
			{
				if (_token == null)
					_token = (string)Application.Current.Resources["token"];
				return _token;
			}
			set
			{
				_token = value;
			}
		}

		/// <summary>
		/// Any value other than None skips the 204 and 400 alerts and early returns, so those
		/// responses fall through to reading the body.
		/// </summary>
		public enum SuppressError
		{
			None,
			NoContent,
			All
		}

		/// <summary>
		/// Returns null on every failure path, "OK" for a 200 when fetchResult is false, and
		/// otherwise the non-blank body. Non-null content always sends a JSON POST, whatever isPost
		/// says.
		/// </summary>
		private static async Task<string> MakeRequest(Page page, string url, bool isPost, string content = null, SuppressError suppressError = SuppressError.None, bool fetchResult = false)
		{
			if (url == null)
				return null;

			if (!CrossConnectivity.Current.IsConnected)
			{
				if (page != null)
					await page.DisplayAlert("Controle internetverbinding.", string.Format("Er is een verbindingsfout opgetreden. Zorg a.u.b. voor een werkende internetverbinding."), "Ok");
				return null;
			}

			//url as logged, without the token
			string logUrl = url.Replace("+", "%2b");
			// The "[token]" placeholder is filled only in the sent URL. Both URLs then escape "+"
			// as "%2b" so a literal plus isn't read as a space in the query.
			url = url.Replace("[token]", Token);
			url = url.Replace("+", "%2b");

			HttpResponseMessage response = null;
			// Set on timeout so the generic connection alert below doesn't appear on top of the
			// timeout alert.
			bool shownConnectionError = false;
			using (HttpClient client = new HttpClient(new HttpClientHandler()))
			{
				try
				{
					//set Timeout to 40 seconds
					client.Timeout = new TimeSpan(0, 0, 40);

					//set Authorization header
					client.DefaultRequestHeaders.Authorization = Authorization;

					if (content != null)
					{
						//set Content-Type header
						StringContent stringContent = null;
						if (content != null)
							stringContent = new StringContent(content, Encoding.UTF8, "application/json");

						response = await client.PostAsync(url, stringContent);
					}
					else
					{
						if (isPost)
						{
							response = await client.PostAsync(url, null);
						}
						else
						{
							response = await client.GetAsync(url);
						}
					}
				}
				catch (TaskCanceledException exceptionCancelled)
				{
					// A timeout lands here after 40 seconds; this alert replaces the generic
					// connection alert below.
					response = null;
					shownConnectionError = true;

					if (page != null)
						await page.DisplayAlert("Verbindingsfout", string.Format("Er is een verbindingsfout opgetreden. Waarschijnlijk is de internetverbinding niet snel genoeg." + Environment.NewLine + Environment.NewLine + "Details: {0}", exceptionCancelled.Message), "Ok");

					LogService.LogError(exceptionCancelled, logUrl);
				}
				catch (Exception ex)
				{
					// Any other exception leaves response null, so the generic connection alert
					// below is shown.
					response = null;
					LogService.LogError(ex, logUrl);
				}
			}

			//empty response is always failure
			if (response == null)
			{
				if (!shownConnectionError)
				{
					if (page != null)
						await page.DisplayAlert("Verbindingsfout", "Er is een verbindingsfout opgetreden, er was een onderbreking in internetverbinding. Probeer het later opnieuw.", "Ok");
					LogService.LogError(new Exception("Empty response, showing connection error."), logUrl);
				}
				else
				{
					LogService.LogError(new Exception("Empty response, not showing connection error."), logUrl);
				}

				return null;
			}

			//all assumed okay when not fetching result
			if (!fetchResult && response.StatusCode == System.Net.HttpStatusCode.OK)
			{
				return "OK";
			}

			//if no content to display or login attempt failed
			if ((suppressError == SuppressError.None) && response.StatusCode == System.Net.HttpStatusCode.NoContent)
			{
				// Login failures are recognised by the exact page type, so a subclass of LoginPage
				// gets the generic alert instead.
				if (page != null && page.GetType() == typeof(CustomerPortal.Appointment.LoginPage))
					await page.DisplayAlert("Ongeldig", "Onjuist e-mail adres of wachtwoord.", "Ok");
				else
				{
					// This branch shows an alert but doesn't return. Execution continues to the
					// body read, where an empty 204 body gives null.
					string alert = "Voor de gemaakte keuze zijn geen opties beschikbaar, maak een andere keuze.";
					if (page != null)
						await page.DisplayAlert("Geen gegevens", alert, "Ok");
					LogService.LogError(new Exception(alert), logUrl);
				}
			}
			//cloud not found
			else if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
			{
				string alert = "Er is een fout opgetreden binnen de app, er is niets gevonden. Probeer het later opnieuw.";
				if (page != null)
					await page.DisplayAlert("Verbindingsfout", alert, "Ok");
				LogService.LogError(new Exception(alert), logUrl);
				return null;
			}
			// bad request
			else if ((suppressError == SuppressError.None) && response.StatusCode == System.Net.HttpStatusCode.BadRequest)
			{
				string alert = "Er is een fout opgetreden binnen de app, er is momenteel geen toegang. Probeer het later opnieuw.";
				if (page != null)
					await page.DisplayAlert("Verbindingsfout", alert, "Ok");

				string errorMessage = null;
				try
				{
					// The body is read only to enrich the log. A failed read is swallowed so the
					// error is still logged.
					errorMessage = await response.Content.ReadAsStringAsync();
					if (!string.IsNullOrWhiteSpace(errorMessage))
						errorMessage = Environment.NewLine + errorMessage;
				}
				catch { }

				LogService.LogError(new Exception(alert), logUrl + errorMessage);
				return null;
			}
			//API unavailable
			else if (response.StatusCode == System.Net.HttpStatusCode.ServiceUnavailable)
			{
				string alert = "Er is een fout opgetreden binnen de app, de cloud kan niet gevonden worden. Probeer het later opnieuw.";

				if (page != null)
					await page.DisplayAlert("Verbindingsfout", alert, "Ok");

				LogService.LogError(new Exception(alert), logUrl);

				return null;
			}
			//API error
			else if (response.StatusCode == System.Net.HttpStatusCode.InternalServerError)
			{
				string alert = "Er is een fout opgetreden binnen de app, verbinding met een onjuiste salon of interne fout. Probeer het later opnieuw.";

				if (page != null)
					await page.DisplayAlert("Verbindingsfout", alert, "Ok");

				LogService.LogError(new Exception(alert), logUrl);

				return null;
			}

			// Reached for 2xx codes, unhandled statuses, and 204 or suppressed 400 responses.
			string result = await response.Content.ReadAsStringAsync();

			// A blank body returns null, which callers can't tell apart from a failure.
			if (string.IsNullOrWhiteSpace(result))
				return null;
			return result;
		}

		public async static Task<string> GetData(Page page, string url, SuppressError suppressError = SuppressError.None)
		{
			// Always a GET with fetchResult true, so even a 200 returns the body rather than "OK".
			return await MakeRequest(page, url, false, null, suppressError, fetchResult: true);
		}

		public async static Task<string> PostData(Page page, string url, string content = null, SuppressError suppressError = SuppressError.None)
		{
			// Passes isPost false, so null content sends a GET, and non-null content is posted as
			// JSON.
			return await MakeRequest(page, url, false, content, suppressError, fetchResult: true);
		}

		public async static Task<bool> PostData(Page page, string url, string content, bool fetchResult, SuppressError suppressError = SuppressError.None)
		{
			// With fetchResult false, a 200 becomes "OK" and gives true. Anything else is parsed
			// as a Result.
			string response = await MakeRequest(page, url, true, content, suppressError, fetchResult);
			// Without fetchResult a 200 answers "OK" and no Result is read.
			if (!fetchResult && response == "OK")
				return true;

			Result result;
			// Any exception from deserialization gives false. Otherwise success needs a non-null
			// Result whose IsError is false.
			try
			{
				result = JsonConvert.DeserializeObject<Result>(response);
			}
			catch
			{
				return false;
			}

			return (result != null && !result.IsError);
		}
	}
}
