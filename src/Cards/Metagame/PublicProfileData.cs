/*
 * Serializable public part of a profile: name, level and current hero.
 */
using System;
using Cards.Model;

namespace Cards.Metagame
{
    [Serializable]
    public class PublicProfileData
    {
        public string name;
        public int level;
        public Hero currentHero;
    }
}
