// Plain stand-in of the account server (users, tokens, invitation codes, cloud saves): it keeps
// everything in memory for as long as the process runs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using DalsaNia.CommonTypes;

namespace TGServer
{
	public class User
	{
		public long Id;
		public string Email;
		public string NickName;
		public string Password;
		public string InvitationCode;
		public long? InvitedBy;
		public int PendingRewards;
	}

	public class Save
	{
		public long Id;
		public long UserId;
		public int InstallationId;
		public long CreatedAt;
		public string Data;
	}

	public class Token
	{
		public long Id;
		public long UserId;
		public byte[] PrivateBytes;
	}

	public class Accounts
	{
		private readonly object _lock = new object();
		private readonly List<User> _users = new List<User>();
		private readonly List<Save> _saves = new List<Save>();
		private readonly Dictionary<long, Token> _tokens = new Dictionary<long, Token>();
		private int _installations;

		public User Register(string email, string nickName, string password)
		{
			lock(_lock)
			{
				if(FindByEmail(email) != null)
				{
					throw new ServiceException(409, "The email is already registered.");
				}
				var user = new User { Id = _users.Count + 1, Email = email, NickName = nickName, Password = password };
				user.InvitationCode = "INV" + user.Id;
				_users.Add(user);
				return user;
			}
		}

		public User FindByEmail(string email)
		{
			lock(_lock)
			{
				return _users.FirstOrDefault(u => string.Equals(u.Email, email.Trim(), StringComparison.OrdinalIgnoreCase));
			}
		}

		public User Authenticate(string email, string password)
		{
			var user = email == null ? null : FindByEmail(email);
			if(user == null || user.Password != password)
			{
				throw new ServiceException(401, "Wrong email or password.");
			}
			return user;
		}

		public string ResetPassword(string email)
		{
			var user = FindByEmail(email);
			if(user == null)
			{
				throw new ServiceException(404, "No user has this email.");
			}
			var password = PasswordHelper.GeneratePassword();
			user.Password = PasswordHelper.SaltAndCompute(user.Email, password);
			return password;
		}

		public IEnumerable<User> GetByIds(IEnumerable<long> ids)
		{
			lock(_lock)
			{
				return _users.Where(u => ids.Contains(u.Id)).ToList();
			}
		}

		public void RedeemCode(User user, string code)
		{
			lock(_lock)
			{
				var inviter = _users.FirstOrDefault(u => u.InvitationCode == code);
				if(inviter == null || inviter == user || user.InvitedBy != null)
				{
					throw new ServiceException(400, "The invitation code cannot be redeemed.");
				}
				user.InvitedBy = inviter.Id;
				inviter.PendingRewards++;
			}
		}

		public void ConsumeReward(User user)
		{
			lock(_lock)
			{
				if(user.PendingRewards == 0)
				{
					throw new ServiceException(400, "No reward is pending.");
				}
				user.PendingRewards--;
			}
		}

		public Token CreateToken(User user)
		{
			lock(_lock)
			{
				var token = new Token { Id = _tokens.Count + 1, UserId = user.Id, PrivateBytes = RandomNumberGenerator.GetBytes(32) };
				_tokens.Add(token.Id, token);
				return token;
			}
		}

		public byte[] GetTokenBytes(long userId, long tokenId)
		{
			lock(_lock)
			{
				Token token;
				return _tokens.TryGetValue(tokenId, out token) && token.UserId == userId ? token.PrivateBytes : null;
			}
		}

		public int RegisterInstallation()
		{
			lock(_lock)
			{
				return ++_installations;
			}
		}

		public Save AddSave(User user, int installationId, string data)
		{
			lock(_lock)
			{
				var save = new Save { Id = _saves.Count + 1, UserId = user.Id, InstallationId = installationId, CreatedAt = DateTime.UtcNow.Ticks, Data = data };
				_saves.Add(save);
				return save;
			}
		}

		public IEnumerable<Save> GetSaves(User user)
		{
			lock(_lock)
			{
				return _saves.Where(s => s.UserId == user.Id).OrderByDescending(s => s.Id).ToList();
			}
		}
	}
}
