/*
 * Reads the Area table through the inherited DbBase query helpers. GetAreaByPid returns the
 * non-deleted children of one parent, and GetJson turns that level into an array string in the
 * current language. The two GetParentsName overloads follow Pid links upward by recursion and
 * build a name that runs from the root down to the given area.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calsarex.Domain;
using Calsarex.Framework;
using Calsarex.Language;
using Calsarex.Repository;

namespace Calsarex.Service
{
    /// <summary>
    /// 地区，服务层，业务逻辑处理层，用于调用事务和防腐处理，降低setter注入乱度划分问题
    /// </summary>
    public class AreaService : DbBase<Area>
    {
        /// <summary>
        /// 获取子级地区的Json数据
        /// </summary>
        /// <param name="pid"></param>
        /// <param name="areaLevel"></param>
        /// <returns></returns>
        public string GetJson(int pid, int areaLevel)
        {
            // Keys are written without quotes and values go inside single quotes as they are, so
            // the result is a JavaScript object-literal string rather than strict JSON.
            string json = "[";

            IList<Area> areaList = GetAreaByPid(pid);
            LanguageType currentLang = LanguageHelper.GetCurrentUseLanguage();
            //根据多语言进行排序
            if (currentLang == LanguageType.English)
                areaList = areaList.OrderBy(p => p.EnName).ToList();
            else
                areaList = areaList.OrderBy(p => p.Name).ToList();
            foreach (var area in areaList)
            {
                json += "{";

                json += "id:'{0}',".FormatWith(area.Id);


                //判断是否多语言，中文与英文的相互转换
                if (currentLang == LanguageType.English)
                    json += "name:'{0}'".FormatWith(area.EnName);
                else
                    json += "name:'{0}'".FormatWith(area.Name);

                //如果不是最后一级，标记为父级
                if (!area.ParentPath.IsEmpty())
                {
                    // The level is the number of ids in ParentPath once the outer commas are
                    // trimmed, e.g. ",1,5," gives 2.
                    int level = area.ParentPath.Trim(',').Split(',').Length;

                    // isParent is added only when the area is above areaLevel and has at least one
                    // child, which costs one extra child query for each such row.
                    if (level < areaLevel && GetAreaByPid(area.Id).Count > 0)
                        json += ",isParent:true";
                }

                json += "},";
            }
            // This removes the comma after the last object; with no children the result is "[]".
            json = json.TrimEnd(',');
            json += "]";
            return json;
        }

        /// <summary>
        /// 根据父ID获取子级子表
        /// </summary>
        /// <param name="pid"></param>
        /// <returns></returns>
        public IList<Area> GetAreaByPid(int pid)
        {
            // Soft-deleted rows (IsDel=1) are left out, and @0 is bound to pid.
            string sql = "WHERE Pid=@0 AND IsDel=0";
            var list = Query(sql, pid);
            return list.ToList();
        }

        public string GetParentsName(int areaID)
        {
            string name = "";

            Area location = SingleOrDefault(areaID);
            if (location!=null)
            {
                LanguageType currentLang = LanguageHelper.GetCurrentUseLanguage();
                //判断是否多语言，中文与英文的相互转换
                if (currentLang == LanguageType.English)
                    name += location.EnName;
                else
                    name += location.Name;
                // Pid 0 marks the top, and each recursive call puts the ancestor's name in front
                // with no separator, e.g. areas 1→2→3 give Name1+Name2+Name3.
                if (location.Pid != 0) {
                    name = GetParentsName(location.Pid) +name;
                }
            }
            
            return name;
        }

        public string GetParentsName(int areaID, string lang, string splitStr)
        {
            string name = "";
            Area location = SingleOrDefault(areaID);
            if (location != null)
            {
                // lang is matched in lower case, and any code other than "en" falls back to Name;
                // every segment is followed by splitStr, so "A/B/" ends with it.
                switch (lang.ToLower())
                {
                    case "cn":
                        name = name + location.Name + splitStr;
                        break;
                    case "en":
                        name = name + location.EnName + splitStr;
                        break;
                    default:
                        name = name + location.Name + splitStr;
                        break;
                }
                if (location.Pid != 0) {
                    name = GetParentsName(location.Pid, lang, splitStr) +name ;
                }
            }
            return name;
        }
    }
}
