/*
 * A plain record of a user's names, type, its enabled, active and admin flags, and group names;
 * Groups stays null until assigned.
 */
using System;
using System.Collections.Generic;

namespace RenneNia
{
    public class User
    {
        public string Name { get; set; }
        public string  FriendlyName{ get; set; }
        public string Type { get; set; }
        public bool Enabled { get; set; }
        public bool IsActive { get; set; }
        public bool IsAdmin { get; set; }

        public List<string> Groups { get; set; }
    }
}
