using System;
using DalleRel;
using Xunit;

namespace NorveNix.Tests
{
	public class CryptoTests
	{
		private readonly byte[] m_Plain = { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 };

		[Fact]
		public void EncryptPadsToWholeBlocksAndDecryptGivesTheBytesBack()
		{
			byte[] secret = AccountCollection.Crypto.Encrypt("pass", m_Plain);
			Assert.Equal(16, secret.Length);
			Assert.NotEqual(m_Plain, new ArraySegment<byte>(secret, 0, 10));
			Assert.Equal(m_Plain, AccountCollection.Crypto.Decrypt("pass", secret));
			Assert.Equal(24, AccountCollection.Crypto.Encrypt("pass", new byte[16]).Length);
		}

		[Fact]
		public void DecryptWithAnotherPassphraseFails()
		{
			byte[] secret = AccountCollection.Crypto.Encrypt("pass", m_Plain);
			SystemException failure = Assert.Throws<SystemException>(() => AccountCollection.Crypto.Decrypt("other", secret));
			Assert.StartsWith("CryptDecrypt failed.\r\nLast error - 0x80090005.\r\nError message - Bad Data.", failure.Message);
		}
	}
}
