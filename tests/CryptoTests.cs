using System;
using DalleRel;
using Xunit;

namespace NorveNix.Tests
{
	public class CryptoTests
	{
		private readonly byte[] m_Plain = { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 };

		[Fact]
		public void EncryptSaltsAndPadsToWholeBlocks()
		{
			byte[] secret = AccountCollection.Crypto.Encrypt("pass", m_Plain);
			// A 16-byte salt, then the data padded to 16-byte blocks.
			Assert.Equal(32, secret.Length);
			Assert.NotEqual(m_Plain, new ArraySegment<byte>(secret, 16, 10));
			Assert.NotEqual(secret, AccountCollection.Crypto.Encrypt("pass", m_Plain));
			Assert.Equal(48, AccountCollection.Crypto.Encrypt("pass", new byte[16]).Length);
		}

		[Fact]
		public void DecryptGivesTheBytesBackOnlyWithTheSamePassphrase()
		{
			// Encrypt("pass", m_Plain) once: a fixed salt, so a wrong key is always caught by the padding.
			byte[] secret = Convert.FromBase64String("qnSc8b+yYwIN4A+3tGOpb7qfHcgJbgMEIWlj2Di7y3Q=");
			Assert.Equal(m_Plain, AccountCollection.Crypto.Decrypt("pass", secret));
			SystemException failure = Assert.Throws<SystemException>(() => AccountCollection.Crypto.Decrypt("other", secret));
			Assert.StartsWith("CryptDecrypt failed.\r\nLast error - 0x80090005.\r\nError message - Bad Data.", failure.Message);
		}
	}
}
