/*
 * Team record storing its logo as raw bytes plus a separate file extension string.
 */
using System;

namespace Ixremex.Infrastructure.DAL.Entities
{
    public class TeamEntity
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string LogoExtension { get; set; }
        public byte[] Logo { get; set; }
    }
}
