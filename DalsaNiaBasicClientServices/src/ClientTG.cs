/*
 * Wraps a signed-in user's calls to the back-end services. The static entry points register, log
 * in, or use a Facebook token, and each builds a ClientTG holding the email, hashed password, user
 * id and the ServiceResolver that maps service names to endpoints. Instance methods build a JSON
 * body and go through the instance Post, which attaches the email and hashed password as headers
 * to every request. The installation id is fetched lazily once and then reused, and user lookups
 * go through a per-instance cache. Serialize and Deserialize round-trip the identity so a later
 * session can rebuild the client without a request.
 */
using System;
using System.Collections.Generic;
using DalsaNia.CommonTypes;
using DalsaNia.CommonTypes.CpdrDependencies;
using DalsaNia.CommonTypes.CpdrDependencies.Exceptions;
using DalsaNia.CommonTypes.Json;
using DalsaNia.CommonTypes.MessageNetworking;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace DalsaNia.BasicClientServices
{
	public class ClientTG
	{
		/// <summary>
		/// Maps a service name to its endpoint string. It is set by Register, CreateCore and
		/// Deserialize, and every request reads it.
		/// </summary>
		private ServiceResolver _serivceResolver;
		/// <summary>
		/// Null until InstallationId is first read or a value is restored by Deserialize.
		/// </summary>
		private int? _installationId;

		private long? _id;
		/// <summary>
		/// Reading this throws InvalidOperationException when no id was set, which happens for a
		/// client deserialized from data lacking an Id field.
		/// </summary>
		public long Id
		{
			get {
				return _id.Value;
			}
		}

		public string Email { get; private set; }
		public string NickName { get; private set; }

		public int InstallationId
		{
			get
			{
				EnsureInstallationIdLoaded();
				return _installationId.Value;
			}
		}

		/// <summary>
		/// Hash computed by PasswordHelper from the email and password. It is sent in place of the
		/// plain password on every authenticated request, and Serialize writes it out.
		/// </summary>
		private string _hashedPassword { get; set; }

		/// <summary>
		/// Per-instance cache of users keyed by id, filled by GetUsersByIds so repeated lookups of
		/// the same user need no request.
		/// </summary>
		private ObjectCache _userTGCache = new ObjectCache();

		/// <summary>
		/// Private, so instances come only from Register, LogIn, the Facebook path or Deserialize.
		/// </summary>
		private ClientTG() { }

		public static void RemindPassword(ServiceResolver serviceResolver, string email)
		{
			var data = new JsonClass();
			data.Add("Email", email);
			Post(serviceResolver, "Users.RemindPassword", data);
		}

		/// <summary>
		/// If the server returns a non-null UserId, the returned email and password are used
		/// directly as the hashed credential to log in. Otherwise the result holds only the email
		/// and its ClientTG stays null.
		/// </summary>
		public static RegisterOrLoginWithFacebookResult RegisterOrLoginWithFacebook(ServiceResolver serviceResolver, string accessToken)
		{
			var data = new JsonClass();
			data.Add("AccessToken", accessToken);
			var response = Post(serviceResolver, "Users.GetCurrentByFacebook", data);
			if (response.HasField("UserId") && response["UserId"] != null)
			{
				return new RegisterOrLoginWithFacebookResult(CreateCore(serviceResolver, response["Email"].Value, response["Password"].Value));
			}
			else
			{
				return new RegisterOrLoginWithFacebookResult(response["Email"].Value);
			}
		}

		public static ClientTG Register(ServiceResolver serviceResolver, string nickName, string email, string password, bool allowEmails)
		{
			// The hash takes the email as well as the password, so a later LogIn needs the same
			// pair to produce the same value.
			var hashedPassword = PasswordHelper.SaltAndCompute(email, password);
			var data = new JsonClass();
			data.Add("Email", email);
			data.Add("NickName", nickName);
			data.Add("Password", hashedPassword);
			data.Add("AllowEmails", allowEmails);
			var result = Post(serviceResolver, "Users.Register", data);

			return new ClientTG { Email = email, _id = result["UserId"].AsLong, NickName = nickName, _hashedPassword = hashedPassword, _serivceResolver = serviceResolver };
		}

		public static ClientTG LogIn(ServiceResolver serviceResolver, string email, string password)
		{
			var hashedPassword = PasswordHelper.SaltAndCompute(email, password);
			return CreateCore(serviceResolver, email, hashedPassword);
		}

		public int GetPendingRewardForInvitedUsersCount ()
		{
			var data = new JsonClass ();
			data.Add ("ApplicationId", (int) this._serivceResolver.Application);
			var result = this.Post ("UserInvitationCodes.GetPendingRewards", data);
			return result["Count"].AsInt;
		}

		public void ConsumeRewardForInvitation ()
		{
			var data = new JsonClass ();
			data.Add ("ApplicationId", (int) this._serivceResolver.Application);
			this.Post ("UserInvitationCodes.ConsumeReward", data);
		}

		public void ConsumeRewardForInvitation (long consumerId)
		{
			var data = new JsonClass ();
			data.Add ("ApplicationId", (int) this._serivceResolver.Application);
			data.Add ("ConsumerUserId", consumerId);
			this.Post ("UserInvitationCodes.ConsumeReward", data);
		}

		public void RedeemInvitationCode (string code, long userId)
		{
			var data = new JsonClass ();
			data.Add ("ApplicationId", (int) this._serivceResolver.Application);
			data.Add ("InvitationCode", code);
			data.Add ("UserId", userId);
			this.Post ("UserInvitationCodes.RedeemCode", data);
		}

		public void RedeemInvitationCode (string code)
		{
			var data = new JsonClass ();
			data.Add ("ApplicationId", (int) this._serivceResolver.Application);
			data.Add ("InvitationCode", code);
			this.Post ("UserInvitationCodes.RedeemCode", data);
		}

		public UserInvitationCodeInfo GetInvitationInfo()
		{
			var data = new JsonClass ();
			data.Add ("ApplicationId", (int) this._serivceResolver.Application);
			var result = this.Post ("UserInvitationCodes.GetInfo", data);

			// InvitedBy counts as absent when the field is missing or its value is null or empty;
			// otherwise it is parsed as a user id.
			long? invitedby = null;
			if (result.HasField ("InvitedBy") && !String.IsNullOrEmpty (result ["InvitedBy"].Value)) {
				invitedby = result ["InvitedBy"].AsLong;
			}
			return new UserInvitationCodeInfo(result ["InvitationCode"].Value, invitedby);
		}

		/// <summary>
		/// Repeats the Users.GetCurrent call used at login. Only NotAuthorizedException maps to
		/// false; any other failure propagates to the caller.
		/// </summary>
		public bool ValidateLogIn()
		{

			var data = new []
			{
				new KeyValuePair<string, string>("Email", Email),
				new KeyValuePair<string, string>("Password", _hashedPassword)
			};

			try
			{
				Post(_serivceResolver, "Users.GetCurrent", data, null);
				return true;
			}
			catch (NotAuthorizedException)
			{
				return false;
			}
		}

		/// <summary>
		/// Iterator: the request is sent only when enumeration starts. CreatedAt is read as a tick
		/// count in UTC.
		/// </summary>
		public IEnumerable<SaveInfo> GetSaves()
		{
			var jResult = Post("SinglePlayerSaves.GetSaves", null);
			foreach (var jItem in jResult["Saves"].AsArray)
				yield return new SaveInfo(jItem["Id"].AsLong, jItem["InstallationId"].AsInt, new DateTime(jItem["CreatedAt"].AsLong, DateTimeKind.Utc));
		}

		public RrmqChannel OpenRrmqChannel(string service)
		{
			// The endpoint must have the form host:port. Without a colon the index read throws,
			// and the host is resolved by DNS to its first address.
			var hostAndPort = _serivceResolver.GetEndpoint(service).Split(':');
			var hostName = hostAndPort[0];
			var port = int.Parse(hostAndPort[1]);
			var ipAddress = GetIPAddress(hostName);

			// The channel receives a delegate rather than a token, so it can obtain a token
			// through GetToken whenever it invokes it. OpenChannel, by contrast, fetches one token
			// up front.
			RrmqChannelGetToken getUserToken = () => GetToken ();
			return RrmqChannel.Connect(new IPEndPoint(ipAddress, port), Id, getUserToken);
		}

		public MQChannel OpenChannel(string service)
		{
			var hostAndPort = _serivceResolver.GetEndpoint(service).Split(':');
			var hostName = hostAndPort[0];
			var port = int.Parse(hostAndPort[1]);
			var ipAddress = GetIPAddress(hostName);
			var token = GetToken();
			return MQChannelFactory.Connect(new IPEndPoint(ipAddress, port), Id, token);
		}

		public byte[] GetSaveData(long id)
		{
			var data = new JsonClass();
			data.Add("Id", id);
			var jResult = Post("SinglePlayerSaves.GetSaveData", data);
			if (!jResult.HasField("Data") || jResult["Data"].Value == null)
				return null;
			else
				return Convert.FromBase64String(jResult["Data"].Value);
		}

		/// <summary>
		/// Returns true for State 0 and false for State -1, and any other State throws. A server
		/// error coded PurchaseReceiptIsInvalid becomes PurchaseFailedException; other post errors
		/// are rethrown unchanged.
		/// </summary>
		public bool RegisterPurchase(string unityReceipt)
		{
			var data = new JsonClass();
			data.Add("UnityReceipt", unityReceipt);
			JsonNode jResult;
			try
			{
				jResult = Post("Purchases.Register", data);
			}
			catch (JsonPostException ex)
			{
				if (ex.ErrorCode == (int)ErrorCode.PurchaseReceiptIsInvalid)
					throw new PurchaseFailedException(ex.Message, ex);
				else
					throw;
			}

			var stateValue = jResult["State"].AsInt;
			if (stateValue == -1) {
				return false;
			}

			if ( stateValue == 0 )
			{
				return true;
			}

			throw new PurchaseFailedException(string.Format("Reciept validation failed or error occured. Contact developers and provide following value '{0}'.", jResult["IsValid"].AsLong.ToString()));
		}

		public long SaveToCloud(IEnumerable<byte> saveFileData)
		{
			var dataToPost = new JsonClass();
			// Reading InstallationId may first post Metrics.RegisterInstallation, so the first
			// save of a session can cost two requests.
			dataToPost.Add("InstallationId", InstallationId);
			dataToPost.Add("Save", Convert.ToBase64String(saveFileData.ToArray()));
			var result = Post("SinglePlayerSaves.Save", dataToPost);
			return result["Id"].AsLong;
		}

		public UserToken GetToken()
		{
			var result = Post("UserTokens.GetToken", null);
			return new UserToken(result["TokenId"].AsLong, Convert.FromBase64String(result["PrivateBytes"].Value));
		}

		/// <summary>
		/// Lazy iterator in two passes. First, each id is looked up in the cache; the caller's own
		/// id is built locally from Id and NickName, while a null result queues the id. Cached
		/// users are yielded first, in input order. Queued ids are then fetched in batches of at
		/// most 50, so 120 unknown ids cost three posts of 50, 50 and 20. Each returned user is
		/// cached and yielded, and ids the server omits are not yielded.
		/// </summary>
		public IEnumerable<UserTG> GetUsersByIds(IEnumerable<long> userIds)
		{
			var queue = new Queue<long>();

			foreach (var userId in userIds)
			{
				var user = _userTGCache.GetOrAdd(userId, id => {
					if (id == this.Id)
						return UserTG.Create (this.Id, this.NickName, false);
					else
						return null;
				});
				if (user == null)
					queue.Enqueue(userId);
				else
					yield return user;
			}
			if (queue.Count <= 0)
				yield break;

			do
			{
				var batchIds = new List<long>();
				while (queue.Count > 0 && batchIds.Count < 50)
					batchIds.Add(queue.Dequeue());

				var data = new JsonClass();

				var jIds = new JsonArray();
				data.Add("Ids", jIds);
				foreach (var id in batchIds)
					jIds.Add(id);

				var result = Post("Users.GetByIds", data)["Users"].AsArray;
				foreach (var jItem in result) {
					var userId = jItem ["Id"].AsLong;
					UserTG user = _userTGCache.GetOrAdd(userId, _ =>
					{
						return UserTG.Create (userId, jItem ["Name"].Value, jItem ["IsTechnicalUser"].AsBool);
					});
					yield return user;
				}
			}
			while (queue.Count > 0);
		}

		public byte[] GetTokenPrivateBytes(long userId, long tokenId)
		{
			var data = new JsonClass();
			data.Add("TokenId", tokenId);
			data.Add("UserId", userId);
			var jResult = Post("UserTokens.GetTokenPrivateBytes", data);
			if (jResult["PrivateBytes"].Value == null)
				return null;
			else
				return Convert.FromBase64String(jResult["PrivateBytes"].Value);
		}

		/// <summary>
		/// Null data becomes an empty JSON object. The email and hashed password are attached as
		/// headers to each instance call.
		/// </summary>
		public JsonNode Post(string service, JsonNode data)
		{
			if (data == null)
				data = new JsonClass();

			var headers = new[]
			{
				new KeyValuePair<string, string>("Email", Email),
				new KeyValuePair<string, string>("Password", _hashedPassword)
		};

			return Cpdr.Get<HttpJsonNetworking>().Post(_serivceResolver.GetEndpoint(service), headers, data);
		}

		/// <summary>
		/// Id and InstallationId are written only when known. A client serialized before its
		/// installation id was fetched will therefore register again after Deserialize.
		/// </summary>
		public string Serialize()
		{
			var jRoot = new JsonClass();
			if (_id.HasValue)
				jRoot.Add("Id", _id.Value);
			jRoot.Add("Email", Email);
			jRoot.Add("NickName", NickName);
			if (_installationId.HasValue)
				jRoot.Add("InstallationId", _installationId.Value);
			jRoot.Add("Password", _hashedPassword);
			return jRoot.ToString();
		}

		/// <summary>
		/// Returns null for a null or empty string. No request is made, so the restored credentials
		/// are untested until the first call; ValidateLogIn can check them.
		/// </summary>
		public static ClientTG Deserialize(ServiceResolver serviceresolver, string serializedString)
		{
			if (string.IsNullOrEmpty(serializedString))
				return null;

			var jRoot = JsonNode.Parse(serializedString);
			var client = new ClientTG ();
			client._serivceResolver = serviceresolver;
			if (jRoot.HasField("Id"))
				client._id = jRoot["Id"].AsLong;
			client.Email = jRoot["Email"].Value ?? string.Empty;
			client.NickName = jRoot["NickName"].Value ?? string.Empty;
			client._hashedPassword = jRoot["Password"].Value ?? string.Empty;
			if (jRoot.HasField("InstallationId"))
				client._installationId = jRoot["InstallationId"].AsInt;
			return client;
		}

		/// <summary>
		/// Only the first DNS result is used; an empty result raises ArgumentException naming
		/// hostName.
		/// </summary>
		private static IPAddress GetIPAddress(string hostName)
		{
			var ipAddresses = Dns.GetHostAddresses(hostName);
			if (ipAddresses.Length == 0)
				throw new ArgumentException("Unable to retrieve address from specified host name.", "hostName");
			return ipAddresses[0];
		}

		/// <summary>
		/// Shared by LogIn and the Facebook path. Users.GetCurrent, sent with the credentials as
		/// headers, supplies the user id and nickname.
		/// </summary>
		private static ClientTG CreateCore(ServiceResolver serviceResolver, string email, string hashedPassword)
		{
			var data = new[]
			{
				new KeyValuePair<string, string>("Email", email),
				new KeyValuePair<string, string>("Password", hashedPassword)
			};
			var result = Post(serviceResolver, "Users.GetCurrent", data, null);

			return new ClientTG{Email = email, _id = result["UserId"].AsLong, NickName = result["NickName"].Value, _hashedPassword = hashedPassword, _serivceResolver = serviceResolver};
		}

		private static JsonNode Post(ServiceResolver serviceResolver, string service, IEnumerable<KeyValuePair<string, string>> headers, JsonNode data)
		{
			if (data == null) data = new JsonClass();

			return Cpdr.Get<HttpJsonNetworking>().Post(serviceResolver.GetEndpoint(service), headers, data);
		}

		/// <summary>
		/// Header-free form, used for registration, password reminders and the Facebook call.
		/// </summary>
		private static JsonNode Post(ServiceResolver serviceResolver, string service, JsonNode data)
		{
			return Post(serviceResolver, service, new KeyValuePair<string, string>[0], data);
		}

		/// <summary>
		/// Registers the installation once per client for the current application and caches the
		/// id, so later reads make no request.
		/// </summary>
		private void EnsureInstallationIdLoaded()
		{
			if (_installationId.HasValue)
				return;

			var data = new JsonClass();
			data.Add("ApplicationId", (int) this._serivceResolver.Application);
			var jResult = Post("Metrics.RegisterInstallation", data);
			_installationId = jResult["InstallationId"].AsInt; 
		}
	}
}
