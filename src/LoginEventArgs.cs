/*
 * Event data carrying a login action and an account name, both fixed at construction and exposed
 * read-only.
 */
using System;

namespace QuataVik
{
    public class LoginEventArgs : EventArgs
    {
        private string _action;
        private string _account;

        public string Action { get { return _action; } }
        public string Account { get { return _account; } }

        public LoginEventArgs(string action, string account)
        {
            this._action = action;
            this._account = account;
        }
    }
}
