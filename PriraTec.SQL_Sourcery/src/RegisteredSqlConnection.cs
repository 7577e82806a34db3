/*
 * Keeps a serializable SQL connection string and an active flag, and reads the login user,
 * password, server and database out of that string by plain substring search instead of a
 * connection-string parser. Each getter finds its key, moves past it and returns the text up to
 * the next ';' or the end of the string.
 */
using System;

namespace PriraTec.SQL_Sourcery {
  [Serializable]
  public class RegisteredSqlConnection {
    public override string ToString() {
      return SqlConnectionString;
    }

    string _sqlConnectionString;
    public string SqlConnectionString { get => _sqlConnectionString; set => _sqlConnectionString = value; }

    public string LoginUser {
      get {
        string s = SqlConnectionString;
        // The search is case-sensitive and takes the first match anywhere in the string, so a
        // lower-case key gives an empty string.
        int iUser = s.IndexOf("User ID");
        if (iUser > -1) {
          // "User ID" has seven characters, so adding eight also skips the following '='; for
          // example, "User ID=sa;" gives "sa".
          iUser += 8;
          int iUserEnd = s.IndexOf(";", iUser);
          if (iUserEnd < 0) iUserEnd = s.Length;
          string sUser = s.Substring(iUser, iUserEnd - iUser).Replace("=", "").Trim();
          return sUser;
        } else return "";
      }
    }

    public string LoginPassword {
      get {
        string s = SqlConnectionString;
        int iPassword = s.IndexOf("Password");
        if (iPassword > -1) {
          // Skips "Password=", so an '=' inside the password is kept.
          iPassword += 9;
          int iPasswordEnd = s.IndexOf(";", iPassword);
          if (iPasswordEnd < 0) iPasswordEnd = s.Length;
          string sPassword = s.Substring(iPassword, iPasswordEnd - iPassword).Trim();
          return sPassword;
        } else return "";
      }
    }

    public string ServerName {
      get {
        string s = SqlConnectionString;
        int iServer = s.IndexOf("Data Source");
        if (iServer > -1) {
          // Adding exactly the key length leaves the '=' in place, and the Replace below strips it
          // along with any '=' inside the name.
          iServer += 11;
          int iServerEnd = s.IndexOf(";", iServer);
          if (iServerEnd < 0) iServerEnd = s.Length;
          string sServer = s.Substring(iServer, iServerEnd - iServer).Replace("=", "").Trim();
          return sServer;
        } else return "(local)";
      }
    }

    public string DatabaseName {
      get {
        string s = SqlConnectionString;
        int iDatabase = s.IndexOf("Initial Catalog");
        if (iDatabase > -1) {
          iDatabase += 15;
          int iDatabaseEnd = s.IndexOf(";", iDatabase);
          if (iDatabaseEnd < 0) iDatabaseEnd = s.Length;
          string sDatabase = s.Substring(iDatabase, iDatabaseEnd - iDatabase).Replace("=", "").Trim();
          return sDatabase;
        } else return "";
      }
    }

    bool _isActive;
    public bool IsActive { get => _isActive; set => _isActive = value; }
  }
}
