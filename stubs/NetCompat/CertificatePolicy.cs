// Stand-in for the .NET Framework networking members missing from .NET 10: System.Net.ICertificatePolicy and
// ServicePointManager.CertificatePolicy (kept, never consulted; validation goes through ServerCertificateValidationCallback).
using System.Security.Cryptography.X509Certificates;

namespace System.Net
{
	/// <summary>
	/// The old certificate check interface, implemented by the game's TrustAllCertificatePolicy.
	/// </summary>
	public interface ICertificatePolicy
	{
		bool CheckValidationResult(ServicePoint srvPoint, X509Certificate certificate, WebRequest request, int certificateProblem);
	}

	/// <summary>
	/// Adds the static property ServicePointManager.CertificatePolicy (a C# 14 extension member).
	/// </summary>
	public static class ServicePointManagerCertificatePolicy
	{
		static ICertificatePolicy sPolicy;

		extension(ServicePointManager)
		{
			public static ICertificatePolicy CertificatePolicy
			{
				get { return sPolicy; }
				set { sPolicy = value; }
			}
		}
	}
}
