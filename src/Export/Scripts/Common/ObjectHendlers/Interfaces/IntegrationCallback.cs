/// <summary>
/// Callbacks for login or connection failure, authorization success, rubies changes, backup
/// loading, received friends, and payment-system initialization.
/// </summary>
public interface IntegrationCallback
{
	void OnLoginFailed(string message);

	void OnConnectionFailed(string errorMessage);

	void OnAuthorizationSuccessSaveReady();

	void OnRubiesChanged();

	void OnLoadFromBackup();

	void OnFriendsReceived();

	void OnPaymentSystemInit();
}
