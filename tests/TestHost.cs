using System;
using System.IO;
using System.Linq;
using Ascon.Pilot.SDK;
using ClosedXML.Excel;
using PilotHost;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Valvofen.Client.Tests
{
    /// <summary>
    /// Хост Pilot в памяти для тестов. Личные настройки общие: ModuleConfChecker подписывается на них один раз на процесс.
    /// </summary>
    public class TestHost : Host
    {
        public static PersonalSettings SharedSettings { get; } = new PersonalSettings();

        public TestHost() : base(SharedSettings)
        {
        }

        /// <summary>Создать объект со значениями атрибутов и файлами (имя, содержимое) и сохранить его</summary>
        public DataObject Add(Guid parentId, IType type, object attributes = null, params (string name, byte[] body)[] files)
        {
            var builder = Modifier.Create(parentId, type);
            foreach (var property in attributes?.GetType().GetProperties() ?? new System.Reflection.PropertyInfo[0])
                builder.SetAttributeAsObject(property.Name.Replace("__", "$"), property.GetValue(attributes));
            foreach (var file in files)
                builder.AddFile(file.name, new MemoryStream(file.body), DateTime.UtcNow, DateTime.UtcNow, DateTime.UtcNow);
            var id = builder.DataObject.Id;
            Modifier.Apply();
            return Repository.Find(id);
        }

        /// <summary>Тело файла объекта по имени</summary>
        public byte[] FileBody(IDataObject obj, string name) =>
            Repository.FileBodies[Repository.Find(obj.Id).ActualFileSnapshot.Files.First(f => f.Name == name).Id];

        /// <summary>Книга Excel из файла объекта</summary>
        public XLWorkbook Workbook(IDataObject obj, string name) => new XLWorkbook(new MemoryStream(FileBody(obj, name)));

        public static byte[] ToBytes(XLWorkbook workbook)
        {
            var stream = new MemoryStream();
            workbook.SaveAs(stream);
            return stream.ToArray();
        }
    }

    /// <summary>Ход операции: запоминает последний отчёт</summary>
    public class Progress : IProgress<Valvofen.Client.Base.Args.ProgressReportArgs>
    {
        public void Report(Valvofen.Client.Base.Args.ProgressReportArgs value)
        {
        }
    }
}
