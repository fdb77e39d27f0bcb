/*
 * Contract for an optional password option: a checkbox with enabled state and tooltip, plus a
 * password and its confirmation entry.
 */
namespace ObneVik.ViewModel.Interfaces {
    public interface IPasswordSetModel {
        bool IsSetPasswordOptional { get; }
        bool IsSetPasswordChecked { get; set; }
        bool IsSetPasswordEnabled { get; }
        string Password { get; set; }
        string PasswordConfirm { get; set; }
        string IsSetPasswordCheckBoxTooltip { get; }
    }
}
