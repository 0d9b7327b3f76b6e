namespace ixtadex {

}
