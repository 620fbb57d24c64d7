using SymeRia.Models;

namespace SymeRia
{
    public interface ILoginManager
    {
        void ShowMainPage();
        void Logout(bool isUpdateAvailable);
        void ShowLoginNoticePage();
        void ShowConsentPage();
        void ShowPhoneNumberPage();
        void ShowTermPage();
        void ShowVerificationCodePage(EmployeeModel model);
        void ShowSuccessfulPage();
        void ShowTutorialPage();
    }
}
