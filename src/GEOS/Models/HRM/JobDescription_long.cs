/*
 * A list of job descriptions, with a success flag, company, terms and error. Each
 * JobDescription_long carries its codes and title, plus in-use, mandatory and remote flags. It
 * also refers to small id-and-name records for its parent, department, level and scope.
 */
using System.Collections.Generic;

namespace GEOS.Models.HRM {
	/// <summary>
	/// JobDescriptions holds the entries; read success and error first.
	/// </summary>
	public class JobDescriptionListResponse {
		public bool success { get; set; }
		public string company { get; set; }
		public string terms { get; set; }
		public Error error { get; set; }
		public List<JobDescription_long> JobDescriptions { get; set; }
	}


	public class Deparment {
		public int Id { get; set; }
		public string Name { get; set; }
	}


	/// <summary>
	/// JDCode and JobCode are two separate text codes next to the numeric Id.
	/// </summary>
	public class JobDescription_long {
		public int Id { get; set; }
		public string JDCode { get; set; }
		public string JobTitle { get; set; }
		public string JobCode { get; set; }
		/// <summary>
		/// Parent, Level and Scope share the same Id and Name shape but are distinct types, so a
		/// value of one cannot be assigned to another.
		/// </summary>
		public Parent Parent { get; set; }
		public Deparment Deparment { get; set; }
		public Level Level { get; set; }
		public Scope Scope { get; set; }
		public bool InUse { get; set; }
		public bool IsMandatory { get; set; }
		public bool IsRemote { get; set; }
	}

	public class Level {
		public int Id { get; set; }
		public string Name { get; set; }
	}


	public class Parent {
		public int Id { get; set; }
		public string Name { get; set; }
	}

	public class Scope {
		public int Id { get; set; }
		public string Name { get; set; }
	}

}
