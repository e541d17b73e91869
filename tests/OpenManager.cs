/*
 * Subclasses TM1APINetManager so tests can call its protected TM1 operations. Create builds a
 * configured manager from one TM1Connection, and each public member forwards to a single protected
 * call.
 */
using System;
using System.Collections.Generic;
using ESObjects;
using EvviTix.ES.Managed;
using RenneNia;
using TM1APINet;

namespace Backend.Tests
{
    /// <summary>
    /// Opens the protected calls of TM1APINetManager to the tests, as the desktop program's TM1APINetManagerEx does.
    /// </summary>
    internal class OpenManager : TM1APINetManager
    {
        public OpenManager(LanguageNet language, LoggerNet logger)
            : base(language, logger)
        {
        }

        /// <summary>
        /// Config, language, logger and cache, then Initialize, in the callers' order.
        /// </summary>
        public static OpenManager Create(TM1Connection connection)
        {
            // LanguagePath is the test output folder, so the language files are read from beside
            // the test assembly.
            ConfigNet config = new ConfigNet(new ESConfig { TM1Connection = connection, LanguagePath = AppDomain.CurrentDomain.BaseDirectory });
            LanguageNet language = new LanguageNet(config.GetESConfig().LanguagePath, "Language", "en");
            LoggerNet logger = new LoggerNet(language);
            // Logger and cache are initialized from the same config before the manager, and the
            // cache and the manager are both given the name Default.
            logger.Initialize(config);
            DataCacheNet cache = new DataCacheNet(language, logger);
            cache.Initialize(config, "Default");
            OpenManager manager = new OpenManager(language, logger);
            manager.Initialize(config, cache, "Default");
            return manager;
        }

        public void CubeCreate(string name, params string[] dimensions) => TM1CubeCreate(name, dimensions);

        public void CubeDelete(string name) => TM1CubeDelete(name);

        public void RuleCreate(string cube, string rule) => TM1RuleCreate(cube, rule);

        public void DimensionCreate(string name) => TM1DimensionCreate(name);

        public void DimensionDelete(string name) => TM1DimensionDelete(name);

        /// <summary>
        /// The dimension name is passed again as the hierarchy name, so only the subset in the
        /// same-named hierarchy is deleted.
        /// </summary>
        public void SubsetDelete(string dimension, string subset) => TM1SubsetDelete(dimension, dimension, subset);

        public void ChoreCreate(ESChoreDefn defn)
        {
            // The Error filled through ref stays local, so a caller sees only exceptions.
            Error error = null;
            TM1ChoreCreateByDefn(defn.Name, defn, ref error);
        }

        public void ChoreDelete(string name) => TM1ChoreDelete(name);

        public void ChoreExecute(string name, EmailInfo emailInfo) => TM1ChoreExecute(name, emailInfo);

        public List<string> ProcessChores(string name)
        {
            // As in ChoreCreate, the Error stays local and only the list is returned.
            Error error = null;
            return TM1ProcessChores(name, ref error);
        }

        public void FolderAdd(string path) => TM1FolderAdd(path);

        public void ApplicationCreate(ESApplicationDefn defn) => TM1ApplicationCreate(defn);

        /// <summary>
        /// IntPtr handles pass straight through; the caller supplies the pool and every handle.
        /// </summary>
        public IntPtr DimensionCreateEmpty(IntPtr pool) => TM1DimensionCreateEmpty(pool);

        public IntPtr ElementInsert(IntPtr pool, IntPtr dimension, IntPtr before, IntPtr name, IntPtr type) => TM1DimensionElementInsert(pool, dimension, before, name, type);
    }
}
