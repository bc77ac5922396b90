// Stand-in for the accounts service (Firebase.Auth), written for this project: email/password accounts kept in accounts.json of the shared network folder.
using System;
using System.Threading.Tasks;
using Firebase.Database;
using UnityEngine;

namespace Firebase.Auth
{
	public sealed class FirebaseUser
	{
		public string UserId { get; internal set; }
	}

	public sealed class FirebaseAuth
	{
		static readonly FirebaseAuth instance = new FirebaseAuth();

		public static FirebaseAuth DefaultInstance { get { return instance; } }

		public Task<FirebaseUser> SignInWithEmailAndPasswordAsync(string email, string password)
		{
			return Account(email, password, false);
		}

		public Task<FirebaseUser> CreateUserWithEmailAndPasswordAsync(string email, string password)
		{
			return Account(email, password, true);
		}

		// The work is done at the call; the task comes back completed or faulted.
		static Task<FirebaseUser> Account(string email, string password, bool create)
		{
			try
			{
				if (HostSettings.Offline)
				{
					throw new InvalidOperationException("A network error has occurred: the accounts server cannot be reached.");
				}
				email = (email ?? string.Empty).Trim().ToLowerInvariant();
				string uid = NetStore.Locked(() =>
				{
					Node accounts = NetStore.Load(NetStore.AccountsFile) as Node ?? new Node();
					object found;
					accounts.TryGetValue(email, out found);
					Node account = found as Node;
					if (create)
					{
						if (account != null)
						{
							throw new InvalidOperationException("The email address is already in use by another account.");
						}
						account = new Node();
						// Any password, even an empty one, and any email text are accepted,
						// whereas Firebase Auth rejects malformed addresses and passwords shorter
						// than six characters.
						account["password"] = password ?? string.Empty;
						account["uid"] = NewUserId(email);
						accounts[email] = account;
						NetStore.Save(NetStore.AccountsFile, accounts);
					}
					else if (account == null)
					{
						throw new InvalidOperationException("There is no user record for this email; the user may have been deleted.");
					}
					else if ((string)account["password"] != (password ?? string.Empty))
					{
						throw new InvalidOperationException("The password is invalid for this email.");
					}
					return (string)account["uid"];
				});
				return Task.FromResult(new FirebaseUser { UserId = uid });
			}
			catch (Exception e)
			{
				// Failures surface as InvalidOperationException with a message only, unlike
				// Firebase, which faults with a FirebaseException carrying an auth error code.
				return Task.FromException<FirebaseUser>(e);
			}
		}

		// 28 letters and digits, the same for the same email and seed, so a run can be repeated.
		static string NewUserId(string email)
		{
			const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
			uint hash = 2166136261;
			foreach (char c in email)
			{
				hash = (hash ^ c) * 16777619;
			}
			System.Random random = new System.Random((int)hash ^ HostSettings.Seed);
			char[] id = new char[28];
			for (int i = 0; i < id.Length; i++)
			{
				id[i] = chars[random.Next(chars.Length)];
			}
			return new string(id);
		}
	}
}
