/*
 * Fixed names used by the view models; DescriptionFileName is the file fetched from each update's
 * path to show its notes.
 */
using System.ComponentModel;
using Jalmenex.Updater;

namespace Updater.Classes
{
    public static class Config
    {
        public const string DescriptionFileName = "Description.txt";
        public const string NewReleasePath = "NewRelease";
        public const string TestReleasePath = "TestRelease";
    }
}
