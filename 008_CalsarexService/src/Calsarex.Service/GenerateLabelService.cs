/*
 * Reads the GenerateLabel.config XML file and turns each child element of its root into a label
 * with a name and an id. Elements are sorted by their name attribute. A label's id is its 1-based
 * position in that order, or 0 when its parentid attribute is -1. GetModelById reads the whole
 * file again on each call and picks a label by position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calsarex.Domain;
using System.Xml.Linq;
using Calsarex.Framework;
using System.IO;
using Calsarex.Config;

namespace Calsarex.Service
{
    public class GenerateLabelService
    {
        public IList<GenerateLabel> ReadXml()
        {
            IList<GenerateLabel> list = new List<GenerateLabel>();
            try
            {
                string AppPath = Path.GetDirectoryName(System.Web.HttpContext.Current.Request.PhysicalApplicationPath);
                string path = ConfigHelper.GetAppConfigPath("GenerateLabel.config");
                path = XmlUtil.GetMapPath(path);
                using (Stream stream = System.IO.File.OpenRead(path))
                {
                    using (System.IO.StreamReader reader = new System.IO.StreamReader(stream))
                    {
                        XDocument xDoc = XDocument.Load(reader);
                        // Every element must carry a name attribute, because sorting reads its
                        // Value. Ids depend on this sort, so adding an element can shift the ids
                        // of the elements after it.
                        List<XElement> xlist = xDoc.Root.Elements().OrderBy(p => p.Attribute("name").Value).ToList();
                        for (int i = 0; i < xlist.Count; i++)
                        {
                            GenerateLabel model = new GenerateLabel();
                            // With no parentid attribute, or any parentid other than -1, the id is
                            // i+1. For example, the third element in name order gets 3.
                            if (xlist[i].Attribute("parentid") == null)
                            {
                                model.LabelId = i + 1;
                            }
                            else {
                                if (xlist[i].Attribute("parentid").Value.ToInt() == -1) {
                                    model.LabelId = 0;
                                }
                                else {
                                    model.LabelId = i+1;
                                }
                                
                            }
                            model.LabelName = xlist[i].Attribute("name").Value;                            
                            list.Add(model);
                        }
                        return list;
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
        public GenerateLabel GetModelById(int id)
        {
            // Indexes by id-1, so id 1 returns the first label in name order. An id below 1 or
            // above the element count throws ArgumentOutOfRangeException.
            return this.ReadXml()[id - 1];
        }
    }
}
