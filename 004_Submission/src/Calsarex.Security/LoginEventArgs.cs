/*
 * Carries the outcome of one login attempt to LoginSuccessOrFailure handlers.
 */
using System;
using Calsarex.Security.Domain;

namespace Calsarex.Security
{
    public class LoginEventArgs : EventArgs
    {
	    private LoginStatus status;
	    /// <summary>
	    /// LoginService passes the real id only on success and 0 for every failure.
	    /// </summary>
	    private int userId;

	    public LoginEventArgs(LoginStatus status, int userId)
	    {
		    this.status = status;
		    this.userId = userId;
	    }

	    public LoginStatus Status
	    {
		    get { return this.status; }
		    set { this.status = value; }
        }
        public int UserId
        {
            get { return userId; }
            set { userId = value; }
        }
    }
}
