using System;

namespace Highway.Common.Utilities
{
    /// <summary>  
    /// Provides Git branch and hash from used with custom attribute [AssemblyGitHead]
    /// </summary>  
    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class AssemblyGitHeadAttribute(string gitBranch, string gitHash) : Attribute
    {
        /// <summary>  
        /// Current Branch
        /// </summary>  
        public string GitBranch { get; } = gitBranch;
        /// <summary>  
        /// Last Commit Hash
        /// </summary>  
        public string GitHash { get; } = gitHash;
    }
}
