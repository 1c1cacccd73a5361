// Plain stand-in of the account server's HTTP JSON services and of its service resolver, on
// 127.0.0.1 only. Purchases.Register always refuses: nothing is paid here. Ads.RewardView is the ad network's
// callback for a finished rewarded view.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using DalsaNia.CommonTypes;
using DalsaNia.CommonTypes.CpdrDependencies.Exceptions;
using DalsaNia.CommonTypes.Json;

namespace TGServer
{
	public class HttpServices
	{
		private readonly HttpListener _listener = new HttpListener();
		private readonly Accounts _accounts;
		private readonly Dictionary<string, Func<JsonNode, User, JsonNode>> _services = new Dictionary<string, Func<JsonNode, User, JsonNode>>();
		private readonly Dictionary<string, Func<JsonNode, JsonNode>> _openServices = new Dictionary<string, Func<JsonNode, JsonNode>>();
		private readonly Dictionary<string, string> _socketServices;
		private readonly string _url;

		public HttpServices(Accounts accounts, GameService game, int port, Dictionary<string, string> socketServices)
		{
			_accounts = accounts;
			_socketServices = socketServices;
			_url = string.Format("http://127.0.0.1:{0}/api/", port);
			_listener.Prefixes.Add(_url);

			_openServices["Users.Register"] = r => Fields(("UserId", _accounts.Register(r["Email"].Value, r["NickName"].Value, r["Password"].Value).Id));
			_openServices["Users.RemindPassword"] = RemindPassword;
			_openServices["Users.GetCurrentByFacebook"] = GetCurrentByFacebook;
			_openServices["Ads.RewardView"] = r => { game.RewardAdView(r["GamerSid"].Value); return new JsonClass(); };

			_services["Users.GetCurrent"] = (r, u) => Fields(("UserId", u.Id), ("NickName", u.NickName));
			_services["Users.GetByIds"] = GetByIds;
			_services["UserInvitationCodes.GetInfo"] = (r, u) => Fields(("InvitationCode", u.InvitationCode), ("InvitedBy", u.InvitedBy.HasValue ? u.InvitedBy.Value.ToString() : null));
			_services["UserInvitationCodes.RedeemCode"] = (r, u) => { _accounts.RedeemCode(u, r["InvitationCode"].Value); return new JsonClass(); };
			_services["UserInvitationCodes.GetPendingRewards"] = (r, u) => Fields(("Count", u.PendingRewards));
			_services["UserInvitationCodes.ConsumeReward"] = (r, u) => { _accounts.ConsumeReward(u); return new JsonClass(); };
			_services["SinglePlayerSaves.Save"] = (r, u) => Fields(("Id", _accounts.AddSave(u, r["InstallationId"].AsInt, r["Save"].Value).Id));
			_services["SinglePlayerSaves.GetSaves"] = GetSaves;
			_services["SinglePlayerSaves.GetSaveData"] = (r, u) => Fields(("Data", _accounts.GetSaves(u).Where(s => s.Id == r["Id"].AsLong).Select(s => s.Data).FirstOrDefault()));
			_services["Metrics.RegisterInstallation"] = (r, u) => Fields(("InstallationId", _accounts.RegisterInstallation()));
			_services["UserTokens.GetToken"] = GetToken;
			_services["UserTokens.GetTokenPrivateBytes"] = GetTokenPrivateBytes;
			_services["Purchases.Register"] = (r, u) => { throw new ServiceException((int)ErrorCode.PurchaseReceiptIsInvalid, "The store stand-in takes no payments."); };
		}

		public void Start()
		{
			_listener.Start();
			var thread = new Thread(Listen) { IsBackground = true };
			thread.Start();
		}

		private void Listen()
		{
			while(true)
			{
				var context = _listener.GetContext();
				ThreadPool.QueueUserWorkItem(o => Answer(context));
			}
		}

		private void Answer(HttpListenerContext context)
		{
			JsonNode response;
			try
			{
				string body;
				using(var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
				{
					body = reader.ReadToEnd();
				}
				var request = JsonNode.Parse(string.IsNullOrWhiteSpace(body) ? "{}" : body);
				var service = context.Request.Url.AbsolutePath.Substring("/api/".Length);

				Func<JsonNode, JsonNode> openService;
				Func<JsonNode, User, JsonNode> userService;
				if(service == "serviceresolver/getservices")
				{
					response = GetServices();
				}
				else if(_openServices.TryGetValue(service, out openService))
				{
					response = openService(request);
				}
				else if(_services.TryGetValue(service, out userService))
				{
					response = userService(request, _accounts.Authenticate(context.Request.Headers["Email"], context.Request.Headers["Password"]));
				}
				else
				{
					throw new ServiceException(404, "Unknown service " + service);
				}
			}
			catch(ServiceException ex)
			{
				response = Fields(("Error", Fields(("Code", ex.Code), ("Message", ex.Message))));
			}

			var bytes = Encoding.UTF8.GetBytes(response.ToString());
			context.Response.ContentType = "application/json";
			context.Response.OutputStream.Write(bytes, 0, bytes.Length);
			context.Response.Close();
		}

		private JsonNode GetServices()
		{
			var services = new JsonArray();
			foreach(var name in _services.Keys.Concat(_openServices.Keys))
			{
				services.Add(Fields(("Service", name), ("Endpoint", _url + name)));
			}
			foreach(var socketService in _socketServices)
			{
				services.Add(Fields(("Service", socketService.Key), ("Endpoint", socketService.Value)));
			}
			return Fields(("Services", services));
		}

		private static JsonClass Fields(params (string Key, JsonNode Value)[] fields)
		{
			var result = new JsonClass();
			foreach(var field in fields)
			{
				result.Add(field.Key, field.Value);
			}
			return result;
		}

		private JsonNode RemindPassword(JsonNode request)
		{
			// The mail stand-in: the new password goes to this process's output.
			var email = request["Email"].Value;
			Console.WriteLine("Mail to {0}: your new password is {1}", email, _accounts.ResetPassword(email));
			return new JsonClass();
		}

		private JsonNode GetCurrentByFacebook(JsonNode request)
		{
			// The sign-in stand-in: a Facebook token stands for the account <token>@facebook.example.
			var email = request["AccessToken"].Value + "@facebook.example";
			var user = _accounts.FindByEmail(email);
			if(user == null)
			{
				return Fields(("Email", email));
			}
			return Fields(("UserId", user.Id), ("Email", user.Email), ("Password", user.Password));
		}

		private JsonNode GetByIds(JsonNode request, User user)
		{
			var users = new JsonArray();
			foreach(var found in _accounts.GetByIds(request["Ids"].AsArray.Select(i => i.AsLong).ToList()))
			{
				users.Add(Fields(("Id", found.Id), ("Name", found.NickName), ("IsTechnicalUser", false)));
			}
			return Fields(("Users", users));
		}

		private JsonNode GetSaves(JsonNode request, User user)
		{
			var saves = new JsonArray();
			foreach(var save in _accounts.GetSaves(user))
			{
				saves.Add(Fields(("Id", save.Id), ("InstallationId", save.InstallationId), ("CreatedAt", save.CreatedAt)));
			}
			return Fields(("Saves", saves));
		}

		private JsonNode GetToken(JsonNode request, User user)
		{
			var token = _accounts.CreateToken(user);
			return Fields(("TokenId", token.Id), ("PrivateBytes", Convert.ToBase64String(token.PrivateBytes)));
		}

		private JsonNode GetTokenPrivateBytes(JsonNode request, User user)
		{
			var bytes = _accounts.GetTokenBytes(request["UserId"].AsLong, request["TokenId"].AsLong);
			return Fields(("PrivateBytes", bytes == null ? null : Convert.ToBase64String(bytes)));
		}
	}
}
